using System;
using FileCache;
using FileIndex;
using DataUnits;
namespace StorageManager
{
    //This class manages the database.
    public class FileManager
    {
      
        private FileIndex.Index m_Index;//reference to the index file which allows us to get binary objects.
        private FileCache.Cache m_Cache;//Our cache which holds our blocks currently in use
        private int m_HighBlock;

        //Creates a new file manager by giving a file path and a file name.  It opens the index
        //and creates the cache.

        public FileManager(String file_path, String file_name)
        {
            
            m_Index = new Index(file_path, file_name);
            m_Cache = new FileCache.Cache();
            // The cache is built with the fixed argument 20.
            m_Cache.CreateTree(20);

            // Seeds the block counter from the index, and FindFreeSpace grows it from there.
            m_HighBlock = m_Index.HighBlock;
        }

        //Creates a new data file using a file path and data file name.
        public static void CreateDataFile(DataUnits.DBChar file_path, DataUnits.DBChar file_name)
        {
           
            DatabaseIO.CreateDataFile(file_path.ToString(), file_name.ToString());
        }

        //Creates the index and the data file using a file path and file name.
        public static void CreateNewFile(string file_path, string file_name)
        {
            // The new index gets block IDs 0 through 9, one Insert call each.
            FileIndex.Index.CreateTree(30, file_path, file_name);

            FileIndex.Index tree = new FileIndex.Index(file_path, file_name);
            for (int x = 0; x < 10; x++)
            {
                tree.Insert(x);
            }

            // Closing releases the index before the FileManager constructor opens it again.
            tree.Close();
        }

        //Returns a database binary object given a DBAddress for that BOB.
        public DataUnits.DBBinaryObject GetBOB(DataUnits.DBAddress address)
        {
            DataUnits.Block current_block = GetBlock(address.BlockID);
            return current_block.GetBOB(address);
        }

        //Updates a database BOB with a given address and the new bob.
        public void UpdateBOB(DataUnits.DBAddress address, DataUnits.DBBinaryObject bob)
        {
            DataUnits.Block current_block = GetBlock(address.BlockID);
            current_block.UpdateBOB(address, bob);

            // The change is queued on the index rather than written here.
            _saveChangeToDisk(current_block);
        }

        //Inserts a DBBinaryObject into the file and cache.  Returns the DBAddress of the inserted object.
        public DataUnits.DBAddress InsertBOB(DataUnits.DBBinaryObject bob)
        {


            // search cache for free space and try to insert it into a certain block
            // if search fails, search database index for free space, create block, insert, return address
            int block_id = FindFreeSpace(bob);
            

            DataUnits.Block rBlock = GetBlock(block_id);


            DataUnits.DBAddress insertValue = rBlock.InsertBOB(bob);

            _saveChangeToDisk(rBlock);

            return insertValue;

        }

        public void Close()
        {
            m_Index.Close();
        }

        //Adds the changed block to the index so that it may be updated.
        private void _saveChangeToDisk(DataUnits.Block block)
        {
            m_Index.AddToChangeQueue(block);
        }

        //Finds free space for the current DBBinaryObject.  Searches the cache first, then searches the index
        //for allocated space.  Returns a block id.

        public int FindFreeSpace(DataUnits.DBBinaryObject bob)
        {
            // -1 means no block found, both for the cache and for the index search.
            int block_id = -1;

            //try to find in cache is free block is availible 

            block_id = m_Cache.FindFreeSpaceInCache(bob);

            if (block_id == -1)
            {

                //add new free space in to cache
                block_id = m_Index.FindFreeSpaceOnDrive(bob, m_Cache);

                //if we could not find any free space, allocate a new block from the file and write it 
                if (block_id == -1)
                {
                    // Pre-increment. With m_HighBlock at 9, block 10 is inserted and returned.
                    m_Index.Insert(++m_HighBlock);
                    block_id = m_HighBlock;
                }
            }
            return block_id;
        }

        //Returns the block with a certain block id.  First searches the cache and then
        //loads from the disk.
        public DataUnits.Block GetBlock(int block_id)
        {

            // try to find block in cache
            DataUnits.Block block = m_Cache.FindBlock(block_id);


            // if we were not able to find it in cache, read from disk and insert into cache
            if (block == null)
            {
                // A block the index cannot load stays out of the cache, so the next call tries the
                // disk again, and null is returned.
                block = m_Index.LoadBlock(block_id);
                if (block != null)
                {
                    m_Cache.Insert(block_id, block);
                }
            }
            
                return block;

            
        }

        //Shuts down the database manager by closing the index.
        public void ShutDown()
        {
            // Does the same as Close.
            m_Index.Close();
        }
    }
}
