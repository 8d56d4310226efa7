using System;
using DataUnits;

namespace StorageManager
{
    //This class communicates directly with the database.  It uses a file manager to 
    //retrieve and update BOB's.


    class DatabaseIO
    {
        FileManager m_FileManager;
        String m_FilePath;
        String m_FileName;

        //The database must have a file name and a path to start up correctly.

        public DatabaseIO(String file_path, String file_name)
        {
            m_FilePath = file_path;
            m_FileName = file_name;
            // The database is opened during construction, so a DatabaseIO is ready for Insert and
            // Get as soon as it exists.
            _startDataBase();

        }

        //Creates the index file and the data file.

        public static void CreateDataFile(String file_path, String file_name)
        {

            FileIndex.Index.CreateTree(30, file_path, file_name);

            FileIndex.Index tree = new FileIndex.Index(file_path, file_name);
            // The new index is seeded with keys 0 through 9 before it is closed.
            for (int x = 0; x < 10; x++)
            {
                tree.Insert(x);

            }

            tree.Close();

        }

        //Starts the FileManager class()
        void _startDataBase()
        {
            m_FileManager = new FileManager(m_FilePath, m_FileName);
        }

        //Inserts data into the file and cache system
        public DataUnits.DBAddress Insert(DataUnits.DBBinaryObject bob)
        {

            // The returned address is what Get takes to read this object back.
            return m_FileManager.InsertBOB(bob);

        }

        //Gets a BOB from the file system
        public DataUnits.DBBinaryObject Get(DataUnits.DBAddress address)
        {
            return m_FileManager.GetBOB(address);
        }


        //Tells the file manager to shut down.
        public void ShutDown()
        {
            System.Console.WriteLine("Shutting down the database."
            );
            m_FileManager.Close();
        }
    }
}
