/*
 * Holds a database schema as a tree of nodes linked first-child/next-sibling: a root whose
 * children are databases, whose children are objects (tables), whose children are columns, with
 * each sibling list kept in ascending ID order by Insert. SchemaTree is the entry point: it
 * inserts nodes and finds them by ID or name, throwing SchemaException when a required node is
 * missing. A DatabaseNode owns the FileManager for its data file, and its ObjectNodes build a
 * TableIndex over that file to insert, update, delete and scan stored binary objects. ColumnNodes
 * describe the columns a RowSet gets for a scan. A database's data file must be open before its
 * indexes are created or loaded, and ShutDown closes every open file.
 */
using System;

using DataUnits;
using StorageManager;


/*=========================================================================================
 
  CLASS SchemaTreeNode
   - Base node in a tree
  
=========================================================================================*/

namespace Schema
{
    /// <summary>
    /// Base for every node: a node's children form a singly linked list that starts at m_FirstChild
    /// and continues through each child's m_Next.
    /// </summary>
    public class SchemaTreeNode
    {
        protected SchemaTreeNode m_FirstChild;
        protected SchemaTreeNode m_Next;
        protected DBInt m_Id;           // Identifier of this node
        protected DBChar m_Name;        // Name of this node

        public virtual DBInt ID { get { return m_Id; } }
        public virtual SchemaTreeNode NextNode { get { return m_Next; } set { m_Next = value; } }
        public virtual DBChar Name { get { return m_Name; } }
        public virtual SchemaTreeNode FirstChild { get { return m_FirstChild; } }

        /// <summary>
        /// Links n into this node's child list so the IDs stay in ascending order, and returns n's
        /// ID. A node whose ID equals an existing one goes after the last equal ID, because only a
        /// strictly smaller ID stops the walk. For example, with children 1, 3, 5, inserting 4
        /// walks past 1 and 3, stops because 4 &lt; 5, and links 4 between 3 and 5.
        /// </summary>
        public virtual DBInt Insert(SchemaTreeNode n)
        {
            if(m_FirstChild == null)
            {
                m_FirstChild = n;
            }
            else if(n.ID < m_FirstChild.ID)
            {
				// The new node is smaller than the current head, so it becomes the new head and
				// points at the old one.
				n.NextNode = m_FirstChild;
                m_FirstChild = n;
            }
            else
            {
                SchemaTreeNode d = m_FirstChild;
                // The walk stops at d, the last node whose successor is not larger than n; if no
                // successor is larger, it stops at the tail and n is appended.
                for(; d.NextNode != null; d = d.NextNode)
                    if(n.ID < d.NextNode.ID)
                        break;

                n.NextNode = d.NextNode;
                d.NextNode = n;
            }

            return n.ID;
        }
    }
}


/*=========================================================================================
 
  CLASS DatabaseNode
  
=========================================================================================*/

namespace Schema
{
    /// <summary>
    /// A database in the schema. Its children are ObjectNodes, and it holds the location of the
    /// data file that those objects' indexes and rows are stored in.
    /// </summary>
    public class DatabaseNode : SchemaTreeNode
    {
        private DBChar      m_FilePath; // path to data file
        private DBChar      m_FileName; // name of data file
        /// <summary>
        /// Null until OpenDataFile runs and again after CloseDataFile, so ObjectNode methods that
        /// pass FileManager on need the file to be open.
        /// </summary>
        private FileManager m_FileManager;


        public DatabaseNode(DBInt id, DBChar name, DBChar file_path, DBChar file_name)
        {
            m_Id = id;
            m_Name = name;
            m_FilePath = file_path;
            m_FileName = file_name;
        }


        public DBChar FilePath { get { return m_FilePath; } }
        public FileManager FileManager { get { return m_FileManager; } }
        public DBChar FileName { get { return m_FileName; } }


        /// <summary>
        /// Opens the data file at most once; a second call while it is open throws instead of
        /// replacing the manager.
        /// </summary>
        public void OpenDataFile()
        {
            if(m_FileManager == null)
                m_FileManager = new FileManager(m_FilePath.ToString(), m_FileName.ToString());
            else
                throw new SchemaException("Data file already open.");
        }


        /// <summary>
        /// Every child must be an ObjectNode whose IndexRoot was already set, since each LoadIndex
        /// call reads that stored root address through this database's FileManager.
        /// </summary>
        public void LoadIndexes()
        {
            for(ObjectNode o = (ObjectNode)m_FirstChild; o != null; o = (ObjectNode)o.NextNode)
                o.LoadIndex();
        }


        /// <summary>
        /// Does nothing if the file is not open; clearing the field afterwards lets OpenDataFile be
        /// called again.
        /// </summary>
        public void CloseDataFile()
        {
            if(m_FileManager != null)
            {
                m_FileManager.ShutDown();
                m_FileManager = null;
            }
        }
    }
}


/*=========================================================================================
 
  CLASS SchemaException
   - Schema errors are thrown using this class
  
=========================================================================================*/

namespace Schema
{
    public class SchemaException : System.ApplicationException
    {
        public SchemaException(string message) : base(message) { }
        /// <summary>
        /// Prefixes "Schema Error: " to the message given at construction.
        /// </summary>
        public override string Message { get { return "Schema Error: " + base.Message; } }
    }
}


/*=========================================================================================
 
  CLASS ObjectNode
  
=========================================================================================*/

namespace Schema
{
	using Indexes;
	using RowSetObjects;

    /// <summary>
    /// A table-like object under a database. Its rows are binary objects kept in the database's
    /// data file and reached through a b-tree TableIndex keyed by an integer row ID.
    /// </summary>
    public class ObjectNode : SchemaTreeNode
    {
        private TableIndex	   m_Index;    // the object's b-tree index
        private DatabaseNode   m_Database; // parent database node
        /// <summary>
        /// The last row key handed out; _insert bumps it before each insert, so keys run 1, 2, 3
        /// and so on after CreateNewIndex sets it to 0.
        /// </summary>
        private DBInt		   m_HighValue; // id of highest indexed binary object
		/// <summary>
		/// Root address stored by the IndexRoot setter and used only by the parameterless
		/// LoadIndex.
		/// </summary>
		private DBAddress      m_RootAddress; // address of the root node of this object's index


        public ObjectNode(DBInt id, DBChar name, DatabaseNode parent_database)
        {
            m_Id = id;
            m_Name = name;
            m_Database = parent_database;
        }


		private ObjectNode(DBInt id, DBChar name, DatabaseNode parent_database, TableIndex table_index)
		{
			m_Id = id;
			m_Name = name;
			m_Database = parent_database;
			m_Index = table_index;
		}


		/// <summary>
		/// Builds an empty index in the open data file and starts key numbering again from zero.
		/// </summary>
		public void CreateNewIndex()
		{
			DBAddress root = TableIndex.CreateIndex(m_Database.FileManager);
			m_Index = new TableIndex(m_Database.FileManager, root);
			m_HighValue = 0;
		}


		/// <summary>
		/// Attaches to an existing index and takes the high value from it, so later inserts
		/// continue past the largest key already there.
		/// </summary>
		public void LoadIndex(DBAddress index_root)
		{
			m_Index = new TableIndex(m_Database.FileManager, index_root);
			m_HighValue = m_Index.HighValue();
		}


		public void LoadIndex()
		{
			LoadIndex(m_RootAddress);
		}


		/// <summary>
		/// The getter reads the root of the loaded index, while the setter only records an address
		/// for a later LoadIndex() call, so a value that is set is not read back until the index is
		/// loaded.
		/// </summary>
		public DBAddress IndexRoot
		{
			get { return m_Index.Root.Address; }
			set { m_RootAddress = value; }
		}


		/// <summary>
		/// Looks up the row's file address in the index and overwrites the stored object in place,
		/// leaving the index unchanged.
		/// </summary>
		public void UpdateRow(DBInt internal_row_id, DBBinaryObject dbo)
		{
			if(m_Index != null)
			{
				DBAddress address = m_Index.FindRowAddress((int)internal_row_id);
				m_Database.FileManager.UpdateBOB(address, dbo);
			}
			else
			{
				throw new SchemaException("Object node references no index.");
			}
		}


		/// <summary>
		/// Removes only the row's key from the index; nothing in this method calls the FileManager.
		/// </summary>
		public void DeleteRow(DBInt internal_row_id)
		{
			if(m_Index != null)
			{
				m_Index.Delete((int) internal_row_id);
			}
			else
			{
				throw new SchemaException("Attempted to delete when table index is null.");
			}
		}


		/// <summary>
		/// Writes the object to the data file first, then indexes the returned address. The key
		/// comes from the high value: with a high value of 5, the row is stored under key 6.
		/// </summary>
		public void InsertRow(DBInt internal_row_id, DBBinaryObject dbo)
		{
			if(m_Index != null)
			{
				DBAddress address;
				address = m_Database.FileManager.InsertBOB(dbo);
				_insert(address);
			}
			else
			{
				throw new SchemaException("Object node references no index.");
			}
		}


		private void _insert(DBAddress address)
		{
			// move high value pointer up & insert new address
			m_HighValue += 1;
			m_Index.Insert((int) m_HighValue, address);
		}


		/// <summary>
		/// Builds an empty row set shaped by the column children, then walks the whole index from
		/// its root to fill it.
		/// </summary>
		public RowSet FullScan()
		{
			RowSet rs = MakeRowSet();
			TableIndexTraverser t = new TableIndexTraverser(m_Database.FileManager);
			t.SetRootNode = m_Index.Root.Address;

			return t.FullTableScan(rs);
		}


		/// <summary>
		/// Returns null when the object has no columns; otherwise the columns are added in the
		/// child list's ascending ID order.
		/// </summary>
		public RowSet MakeRowSet()
		{
			if(m_FirstChild != null)
			{
				RowSet rs = new RowSet();
                return ((ColumnNode)m_FirstChild).AddToRowSet(rs);
			}
			else
			{
				return null;
			}
		}
	}
}


/*=========================================================================================
 
  CLASS SchemaRootNode
   - Root node of a schema tree
  
=========================================================================================*/

namespace Schema
{
	/// <summary>
	/// Top of the tree; every child is treated as a DatabaseNode.
	/// </summary>
	public class SchemaRootNode : SchemaTreeNode
	{
		public void ShutDown()
		{
			// Closes each database's data file in turn; databases whose files were never opened
			// are skipped by CloseDataFile.
			for(DatabaseNode d = (DatabaseNode)m_FirstChild; d != null; d = (DatabaseNode)d.NextNode)
			{
				d.CloseDataFile();
			}
		}
	}
}


/*=========================================================================================
 
  CLASS ColumnNode
   - Column node in a table's subtree
  
=========================================================================================*/

namespace Schema
{
	using Indexes;
	using RowSetObjects;

    /// <summary>
    /// Describes one column of an object: its type code and length, plus a link back to the owning
    /// object for its name.
    /// </summary>
    public class ColumnNode : SchemaTreeNode
    {
        private DBInt m_Type;
        private DBInt m_Length;
        private ObjectNode m_Object;


        public ColumnNode(DBInt id, DBChar name, DBInt type, DBInt length, ObjectNode parent_object)
        {
            m_Id = id;
            m_Name = name;
            m_Type = type;
            m_Length = length;
            m_Object = parent_object;
        }


        /// <summary>
        /// Adds this column and then, by recursion through m_Next, every later sibling, so calling
        /// it on the first child adds all columns in ID order. It returns the same RowSet it was
        /// given, and the recursion depth grows with the number of columns.
        /// </summary>
        public RowSet AddToRowSet(RowSet rs)
        {
            rs.AddColumn(m_Object.Name, m_Name, m_Type, m_Length);

            if(m_Next != null)
                return rs = ((ColumnNode)m_Next).AddToRowSet(rs);
            else
                return rs;
        }


        public DBInt Length { get { return m_Length; } }
    }
}


/*=========================================================================================
 
  CLASS SchemaTree
   - The schema is implemented using this class which contain 0+ database nodes.
  
=========================================================================================*/

namespace Schema
{
    /// <summary>
    /// Public entry point to the schema. Each lookup goes level by level from the root, and the Get
    /// methods throw SchemaException where the Exists methods return false.
    /// </summary>
    public class SchemaTree
    {
        private SchemaRootNode m_Root;


        public SchemaTree()
        {
            m_Root = new SchemaRootNode();
        }

        
        // NODE INSERTION METHODS
        public void InsertDatabaseNode(DatabaseNode n)
        {
            m_Root.Insert(n);
        }

        
        /// <summary>
        /// Throws through GetDatabaseNode if the database ID is unknown; the same holds for the
        /// other insert methods and their lookups.
        /// </summary>
        public void InsertObjectNode(DBInt database_id, ObjectNode n)
        {
            GetDatabaseNode(database_id).Insert(n);
        }
        

        public void InsertColumnNode(DBInt database_id, DBInt object_id, ColumnNode n)
        {
            GetObjectNode(database_id, object_id).Insert(n);
        }


        public void InsertObjectNode(DBChar database_name, ObjectNode n)
        {
            GetDatabaseNode(database_name).Insert(n);
        }


        public void InsertColumnNode(DBChar database_name, DBChar object_name, ColumnNode n)
        {
            GetObjectNode(database_name, object_name).Insert(n);
        }


        // NODE EXTRACTION METHODS
        public DatabaseNode GetDatabaseNode(DBInt database_id)
        {
            SchemaTreeNode d = _findChildInNode(m_Root, database_id);

            if(d != null)
                return (DatabaseNode)d;
            else
                throw new SchemaException("Database not found in schema tree.");
        }


        public DatabaseNode GetDatabaseNode(DBChar database_name)
        {
            SchemaTreeNode d = _findChildInNode(m_Root, database_name);

            if(d != null)
                return (DatabaseNode)d;
            else
                throw new SchemaException("Database '" + database_name + "' not found in schema tree");
        }


        public bool DatabaseExists(DBChar database_name)
        {
            if(_findChildInNode(m_Root, database_name) != null)
                return true;
            else
                return false;
        }


        /// <summary>
        /// A missing database throws with the database message from GetDatabaseNode, and a missing
        /// object throws with this method's own message.
        /// </summary>
        public ObjectNode GetObjectNode(DBInt database_id, DBInt object_id)
        {
            SchemaTreeNode o = GetDatabaseNode(database_id);
            o = _findChildInNode(o, object_id);

            if(o != null)
                return (ObjectNode)o;
            else
                throw new SchemaException("Object not found in schema tree.");
        }


        public ObjectNode GetObjectNode(DBChar database_name, DBChar object_name)
        {
            SchemaTreeNode o = GetDatabaseNode(database_name);
            o = _findChildInNode(o, object_name);

            if(o != null)
                return (ObjectNode)o;
            else
                throw new SchemaException("Object '" + object_name + "'not found in schema tree.");
        }


        public ObjectNode GetObjectNode(DatabaseNode database_node, DBInt object_id)
        {
            SchemaTreeNode o = _findChildInNode(database_node, object_id);

            if(o != null)
                return (ObjectNode)o;
            else
                throw new SchemaException("Object not found in schema tree.");
        }


        public ObjectNode GetObjectNode(DatabaseNode database_node, DBChar object_name)
        {
            SchemaTreeNode o = _findChildInNode(database_node, object_name);

            if(o != null)
                return (ObjectNode)o;
            else
                throw new SchemaException("Object/table '" + object_name + "' not found in schema tree.");
        }


        /// <summary>
        /// The cast of a null lookup result stays null, so an unknown database simply yields false.
        /// </summary>
        public bool ObjectExists(DBChar database_name, DBChar object_name)
        {
            DatabaseNode d = (DatabaseNode)_findChildInNode(m_Root, database_name);

            if(d != null && _findChildInNode(d, object_name) != null)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Only a missing database throws its own message; a missing object leaves c null, so it is
        /// reported as a missing column.
        /// </summary>
        public ColumnNode GetColumnNode(DBInt database_id, DBInt object_id, DBInt column_id)
        {
            SchemaTreeNode c = GetDatabaseNode(database_id);
            c = _findChildInNode(c, object_id);
            if(c != null)
                c = _findChildInNode(c, column_id);

            if(c != null)
                return (ColumnNode)c;
            else
                throw new SchemaException("Column not found in schema tree.");
        }


        public ColumnNode GetColumnNode(DBChar database_name, DBChar object_name, DBChar column_name)
        {
            SchemaTreeNode c = GetDatabaseNode(database_name);
            c = _findChildInNode(c, object_name);
            if(c != null)
                c = _findChildInNode(c, column_name);

            if(c != null)
                return (ColumnNode)c;
            else
                throw new SchemaException("Column '" + column_name + "' not found in schema tree.");
        }


        /// <summary>
        /// Unlike GetColumnNode, this never throws: any missing level gives false.
        /// </summary>
        public bool ColumnExists(DBChar database_name, DBChar object_name, DBChar column_name)
        {
            SchemaTreeNode c = _findChildInNode(m_Root, database_name);
            if(c != null)
                c = _findChildInNode(c, object_name);

            if(c != null && _findChildInNode(c, column_name) != null)
                return true;
            else
                return false;
        }


        public ColumnNode GetColumnNode(ObjectNode object_node, DBInt column_id)
        {
            SchemaTreeNode c = _findChildInNode(object_node, column_id);

            if(c != null)
                return (ColumnNode)c;
            else
                throw new SchemaException("Column not found in schema tree.");
        }


        public ColumnNode GetColumnNode(ObjectNode object_node, DBChar column_name)
        {
            SchemaTreeNode c = _findChildInNode(object_node, column_name);

            if(c != null)
                return (ColumnNode)c;
            else
                throw new SchemaException("Column " + column_name + " not found in schema tree");
        }


        // CREATE UNIQUE ID METHOD
        public DBInt CreateUniqueID(SchemaTreeNode n)
        {
            DBInt id = 0;

            if(n.FirstChild != null)
            {
                SchemaTreeNode p = n.FirstChild;
                for(; p.NextNode != null; p = p.NextNode);
                id = p.ID + 1;
            }

            return id;
        }


        // PRIVATE NODE CHILD LOCATION METHODS
        private SchemaTreeNode _findChildInNode(SchemaTreeNode search_in_node, DBInt child_id)
        {
            if(search_in_node.FirstChild != null)
            { 
                SchemaTreeNode c = search_in_node.FirstChild;
                for(; c != null; c = c.NextNode)
                {
                    if(c.ID == child_id)
                        break;
                }

                return c;
            }

            return null;
        }


        /// <summary>
        /// Same scan by name using DBChar's == comparison; with duplicate names, the child with the
        /// lowest ID wins.
        /// </summary>
        private SchemaTreeNode _findChildInNode(SchemaTreeNode search_in_node, DBChar child_name)
        {
            if(search_in_node.FirstChild != null)
            { 
                SchemaTreeNode c = search_in_node.FirstChild;
                for(; c != null; c = c.NextNode)
                {
                    if(c.Name == child_name)
                        break;
                }

                return c;
            }

            return null;
        }


        /// <summary>
        /// Closes all open data files; call it before discarding the tree so every FileManager is
        /// shut down.
        /// </summary>
        public void ShutDown()
        {
            m_Root.ShutDown();
        }
    }
}
