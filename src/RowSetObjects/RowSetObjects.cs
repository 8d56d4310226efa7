/*
 * Stores tabular query results column by column. A RowSet keeps a singly linked chain of
 * ColumnData, and each column keeps its values in a chain of fixed-size ColumnArray chunks (256
 * slots by default) that grows one chunk at a time as values are appended. Rows are filled either
 * whole, by InsertRow decoding a packed byte buffer, or one value at a time through InsertColumn;
 * CheckIfRowFull tells when the last column has caught up with the head column. Reading goes
 * through a Cursor, which must be created by CreateCursor after all columns are defined and steps
 * through slots in lockstep across every column. The public AddColumn puts an INTERNAL_ID integer
 * column at the head, so column number 0 normally holds the row ID and user columns start at 1.
 */
using DataUnits;

namespace RowSetObjects
{
    public class RowSetException : System.ApplicationException {
        public RowSetException(string message) : base(message) {}

        /// <summary>
        /// Message is overridden so that every read of it, including through an
        /// ApplicationException reference, gets the "RowSet Error: " prefix in front of the text
        /// given to the constructor.
        /// </summary>
        public override string Message { get { return "RowSet Error: " + base.Message; } }
    }

    /// <summary>
    /// Holds, for each column, the chunk that contains the current row. The slot read and written
    /// is m_row + 1, so m_row sits one behind the current slot and -1 means slot 0 of the current
    /// chunk.
    /// </summary>
    internal class Cursor {
        /// <summary>
        /// Used only as the walking pointer in MoveFirst and MoveLast; each leaves it back at the
        /// row set's first column, and each relies on it starting there at the next call.
        /// </summary>
        private RowSetObjects.ColumnData m_cd;
        private ColumnArray[] m_arrays;
        private RowSetObjects.RowSet m_rs;
        private int m_row;

        public Cursor(RowSetObjects.RowSet rs) {
            m_rs = rs;
            m_cd = m_rs.GetFirstColumnObject;
            if (m_cd == null) {
                throw new RowSetException("RowSet is empty.");
            }

            // Sized once from the column count at this moment, and MoveFirst stores one chunk per
            // column into it, so all columns must be added before the cursor is created.
            m_arrays = new ColumnArray[m_rs.NumColumns];

            MoveFirst();
         }

        public void MoveFirst() {
            int i = 0;
            while (m_cd != null) {
                m_arrays[i] = m_cd.FirstArray;
                m_cd = m_cd.NextColumn;
                i++;
            }
            m_cd = m_rs.GetFirstColumnObject;
            m_row = -1;
        }

        public void MoveLast() {
            int i = 0;
            while (m_cd != null) {
                m_arrays[i] = m_cd.LastArray;
                m_cd = m_cd.NextColumn;
                i++;
            }
            m_cd = m_rs.GetFirstColumnObject;
            // Uses the head column's insert position in its last chunk. After 5 values
            // InsertPosition is 5, m_row becomes 3 and the current slot is 4, the last filled one;
            // with InsertPosition 0 or 1 the Max clamps m_row to -1, which is slot 0.
            m_row = System.Math.Max(m_cd.InsertPosition - 2, -1);
        }

        /// <summary>
        /// At the last slot of a chunk (with 256 slots, m_row 254 reading slot 255) it switches
        /// every column to its next chunk and restarts at slot 0, or, if there is no next chunk,
        /// steps past the chunk end and returns false. Inside a chunk it returns true even when the
        /// next slot is empty, so callers check End to detect the end of filled data.
        /// </summary>
        public bool MoveNext() {
            if (m_row + 1 >= m_rs.ArraySize - 1) {
                // Only column 0's chain is checked; all columns are then moved together, which
                // relies on each column having as many chunks as column 0.
                if (m_arrays[0].Next != null) {
                    for (int i = 0; i < m_arrays.Length; i++) {
                        m_arrays[i] = m_arrays[i].Next;
                    }
                    m_row = -1;
                }
                else {
                    m_row++;
                    return false;
                }
            }
            else {
                m_row++;
            }
            
            return true;
         }

        public DBDataType GetColumnValue(int col_number) {
            // The ColumnArray indexer throws RowSetException when the slot lies outside the chunk,
            // as after MoveNext returned false (m_row 255 gives slot 256).
            return m_arrays[col_number][m_row + 1];
        }

        public void SetColumnValue(int col_number, DBDataType value) {
            m_arrays[col_number][m_row + 1] = value;
        }
        
        /// <summary>
        /// Writes into column 0, the position the public AddColumn gives INTERNAL_ID.
        /// </summary>
        internal void SetInternalRowID(DBInt value)
        {
            m_arrays[0][m_row + 1] = value;
        }

        /// <summary>
        /// Reports m_row, one less than the slot actually used, and relative to the current chunk
        /// only.
        /// </summary>
        public int ArrayPosition { get { return m_row; } }

        /// <summary>
        /// True past the chunk end or when column 0's current slot is empty, since a null there
        /// marks a row that was never inserted. The first branch adds the bounds check needed at
        /// the last slot, where m_row + 1 may already equal ArraySize.
        /// </summary>
        internal bool End {
            get {
                if (m_row + 1 >= m_rs.ArraySize - 1) {
                    if (m_row + 1 >= m_rs.ArraySize || m_arrays[0][m_row + 1] == null)
                        return true;
                    
                    return false;
                }
                else {
                    if (m_arrays[0][m_row +1] == null) {
                        return true;
                    } else {
                        return false;
                    }
                }
            }
        }
    }


    public class RowSet {

        /// <summary>
        /// Slot count of every chunk created for this row set's columns; set to 256 by the
        /// constructor.
        /// </summary>
        private int m_ArraySize;
        private ColumnData m_FirstColumn;
        /// <summary>
        /// True until the first InsertRow or InsertColumn; CheckIfRowFull returns false while it is
        /// set, so a row set with nothing inserted is never reported full.
        /// </summary>
        private bool m_New;
        private Cursor m_Cursor;
        private DBChar m_Message;

        public RowSet() {
            m_ArraySize = 256;
            m_New = true;
        }

        /// <summary>
        /// The first call also creates the INTERNAL_ID INTEGER column ahead of the requested one,
        /// so the first user column gets number 1. Later calls walk to the tail and append, keeping
        /// definition order.
        /// </summary>
        public void AddColumn(DBChar object_name, DBChar col_name, DBInt type, DBInt length) {
            if (m_FirstColumn == null) {
                m_FirstColumn = new ColumnData(m_ArraySize, object_name, "INTERNAL_ID", DBTypes.INTEGER, 11);
                m_FirstColumn.NextColumn = new ColumnData(m_ArraySize, object_name, col_name, type, length);
            }
            else {
                ColumnData cd;

                for (cd = m_FirstColumn; cd.NextColumn != null; cd = cd.NextColumn) ;
                cd.NextColumn = new ColumnData(m_ArraySize, object_name, col_name, type, length);
            }
        }

        /// <summary>
        /// Unlike the public overload, no INTERNAL_ID column is added, so in a row set built only
        /// from copied columns, column 0 is the first copied column.
        /// </summary>
        internal void AddColumn(ColumnData column) {
            if (m_FirstColumn == null) {
                m_FirstColumn = column;
            }
            else {
                ColumnData cd;

                for (cd = m_FirstColumn; cd.NextColumn != null; cd = cd.NextColumn) ;
                cd.NextColumn = column;
            }
        }

        public void CopyColumnToRowSet(DBChar object_name, DBChar col_name, RowSet rs) {
            // ShallowCopy keeps the same ColumnArray chunk objects, so values already stored are
            // shared with this row set, while the copy's insert position and last-chunk reference
            // are its own and advance separately. Clearing NextColumn stops the rest of this chain
            // from being appended after the copy.
            ColumnData cd = _findColumn(object_name, col_name).ShallowCopy();
            cd.NextColumn = null;
            rs.AddColumn(cd);
        }

        /// <summary>
        /// Stores internal_row_id in the head column, then decodes bob.Bytes in column order from a
        /// running offset, each value taking its type's Length bytes, a CHAR its declared length
        /// and an ADDRESS four bytes. For example, an INTEGER then a CHAR of length 10 reads the
        /// integer at offset 0 and the text at the integer's Length. A column whose type matches
        /// none of the five checks gets no value and does not advance the offset.
        /// </summary>
        public void InsertRow(DBBinaryObject bob, DBInt internal_row_id) {
            if (m_New)
                m_New = false;

            m_FirstColumn.InsertColumnData(internal_row_id);

            ColumnData cd = m_FirstColumn.NextColumn;

            byte[] bytes = bob.Bytes;

            int offset = 0;

            while (cd != null) {
                if (cd.Type == DBTypes.SHORT) {
                    DBShort s = new DBShort(0);
                    s.SetBytes(bytes, offset, 0, s.Length);
                    cd.InsertColumnData(s);

                    offset += s.Length;
                }
                if (cd.Type == DBTypes.INTEGER) {
                    DBInt i = new DBInt(0);
                    i.SetBytes(bytes, offset, 0, i.Length);
                    cd.InsertColumnData(i);

                    offset += i.Length;
                }
                if (cd.Type == DBTypes.LONG) {
                    DBLong l = new DBLong(0);
                    l.SetBytes(bytes, offset, 0, l.Length);
                    cd.InsertColumnData(l);

                    offset += l.Length;
                }
                if (cd.Type == DBTypes.CHAR) {
                    DBChar c = new DBChar(cd.Length);
                    c.SetBytes(bytes, offset, 0, c.Length);
                    cd.InsertColumnData(c);

                    offset += c.Length;
                }
                if (cd.Type == DBTypes.ADDRESS) {
                    DBAddress a = new DBAddress();
                    a.SetBytes(bytes, offset, 0, 4);
                    cd.InsertColumnData(a);

                    offset += 4;
                }
                cd = cd.NextColumn;
            }
        }

        public void InsertColumn(DBChar object_name, DBChar col_name, DBDataType col_data) {
            ColumnData cd = _findColumn(object_name, col_name);

            if (cd == null) {
                throw new RowSetException("Column not found in RowSet.");
            }

            // Any column accepts CHAR data; other data must have the column's own type.
            if (cd.Type != col_data.Type && col_data.Type != DBTypes.CHAR) {
                throw new RowSetException("Column type does not match insert data type.");
            }

            if (m_New)
                m_New = false;

            // Appends at this column's own insert position only, so a row filled this way is
            // complete once every column has been given one value, which CheckIfRowFull tests.
            cd.InsertColumnData(col_data);
        }

        /// <summary>
        /// Compares the last column's insert position with the head column's, since CompareArrayPos
        /// tests only the tail. After InsertRow, or after one InsertColumn per column, both
        /// positions are equal and the row counts as full.
        /// </summary>
        public bool CheckIfRowFull() {
            return (!m_New && ((m_FirstColumn != null) && (m_FirstColumn.CompareArrayPos(m_FirstColumn.InsertPosition))));
        }

        public DBChar GetColumnName(DBInt col_num) {
            // Column numbers count from 0 at the head column, which is normally INTERNAL_ID.
            ColumnData cd = _findColumn(col_num);
            return cd.Name;
        }

        private ColumnData _findColumn(DBChar object_name, DBChar col_name) {
            if (m_FirstColumn == null) {
                return null;
            }

            return m_FirstColumn.FindColumn(object_name, col_name);
        }

        private ColumnData _findColumn(DBInt col_num) {
            if (m_FirstColumn == null) {
                return null;
            }

            return m_FirstColumn.FindColumn(col_num, -1);
        }

        /// <summary>
        /// Concatenates the current cursor row's values for column 1 onward in column order,
        /// skipping column 0, and needs CreateCursor to have been called. The first loop sums value
        /// lengths so the buffer has exactly the size of the copied bytes.
        /// </summary>
        public DBBinaryObject GetRowBytes() {

            int NUM_COL = NumColumns;

            int length = 0;
            for (int i = 1;i<NUM_COL;i++)
            {
                length += m_Cursor.GetColumnValue(i).Length;
            }
            DBBinaryObject bytes = new DBBinaryObject(length);

            int startCopy = 0;
            for (int col=1;col<NUM_COL;col++)
            {
                System.Array.Copy(m_Cursor.GetColumnValue(col).Bytes, 0, bytes.Bytes, startCopy, m_Cursor.GetColumnValue(col).Length);
                startCopy += m_Cursor.GetColumnValue(col).Length;
            }

            return bytes;
        }

        /// <summary>
        /// Replaces any earlier cursor; the new one starts at slot 0 of every column's first chunk
        /// and throws if the row set has no columns.
        /// </summary>
        public void CreateCursor() {
            m_Cursor = new Cursor(this);
        }

        public void MoveFirst() {
            if (m_Cursor == null) {
                throw new RowSetException("No cursor for RowSet.");
            }

            m_Cursor.MoveFirst();
        }

        public void MoveLast() {
            if (m_Cursor == null) {
                throw new RowSetException("No cursor for RowSet.");
            }

            m_Cursor.MoveLast();
        }

        public bool MoveNext() {
            if (m_Cursor == null) {
                throw new RowSetException("No cursor for RowSet.");
            }

            return m_Cursor.MoveNext();
        }

        /// <summary>
        /// Resolves the name to its position in the chain, matching on column name only, so when
        /// two objects share a column name the first one wins; an unknown name throws
        /// RowSetException.
        /// </summary>
        public DBDataType this[DBChar col_name] {
            get { return m_Cursor.GetColumnValue(_getColumnNumber(col_name)); }
            set { m_Cursor.SetColumnValue(_getColumnNumber(col_name), value); }
        }

        /// <summary>
        /// The number indexes the cursor's per-column arrays directly, so 0 reads the head column.
        /// </summary>
        public DBDataType this[DBInt col_id] {
            get { return m_Cursor.GetColumnValue(System.Convert.ToInt32(col_id)); }
            set { m_Cursor.SetColumnValue(System.Convert.ToInt32(col_id), value); }
        }

        public void SetInternalRowID(DBInt value) {
            m_Cursor.SetInternalRowID(value);
        }

        /// <summary>
        /// Dropping the head, normally INTERNAL_ID, shifts every column number down by one.
        /// </summary>
        public void DeleteFirstColumn() {
            if (m_FirstColumn == null) {
                throw new RowSetException("RowSet is empty.");
            }

            m_FirstColumn = m_FirstColumn.NextColumn;
        }

        private int _getColumnNumber(DBChar col_name) {
            if (m_FirstColumn == null) {
                throw new RowSetException("RowSet is empty.");
            }

            // Starting at -1 makes the head column number 0.
            return m_FirstColumn.GetColumnNumber(col_name, -1);
        }

        internal ColumnData GetFirstColumnObject { get { return m_FirstColumn; } }
        internal int ArraySize { get { return m_ArraySize; } }
        public int NumColumns {
            get {
                if (m_FirstColumn != null) {
                    return m_FirstColumn.NumColumns;
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Starts after the head column because the public AddColumn recreates a fresh INTERNAL_ID
        /// column in the copy; the result has the same user columns and no data, or is null when
        /// there are no columns.
        /// </summary>
        public RowSet CreateEmptyCopy() {
            if (m_FirstColumn != null) {
                RowSet rs = new RowSet();

                ColumnData cd;
                for (cd = m_FirstColumn.NextColumn; cd != null; cd = cd.NextColumn) {
                    rs.AddColumn(cd.Object, cd.Name, cd.Type, cd.Length);
                }

                return rs;
            }
            else {
                return null;
            }
        }

        public bool End { get { return m_Cursor.End; } }

        public DBChar Message { get { return m_Message; } set { m_Message = value; } }
    }

    /// <summary>
    /// One column's definition plus the chain of value chunks it writes into; columns link through
    /// NextColumn, and several methods recurse along that chain.
    /// </summary>
    internal class ColumnData {
        private int m_array_size;
        private DBChar m_ObjectName;
        private DBChar m_Name;
        private DBInt m_Type;
        private DBInt m_Length;
        private ColumnArray m_First;
        private ColumnArray m_Last;
        private ColumnData m_Next;
        /// <summary>
        /// Next slot to write in m_Last; it ranges from 0 to m_array_size and equals m_array_size
        /// when the last chunk is full but no later insert has yet needed a new one.
        /// </summary>
        private int m_InsertPos;

        public ColumnData(int array_size, DBChar object_name, DBChar col_name, DBInt type, DBInt length) {
            m_array_size = array_size;
            m_ObjectName = object_name;
            m_Name = col_name;
            m_Type = type;
            m_Length = length;
            m_First = new ColumnArray(m_array_size);
            m_Last = m_First;
            m_InsertPos = 0;
        }

        /// <summary>
        /// Used by ShallowCopy to carry over chunk references, position and link as they are.
        /// </summary>
        private ColumnData(int array_size, DBChar object_name, DBChar col_name, DBInt type, DBInt length, ColumnArray first, ColumnArray last, int insert_pos, ColumnData next_column) {
            m_array_size = array_size;
            m_ObjectName = object_name;
            m_Name = col_name;
            m_Type = type;
            m_Length = length;
            m_First = first;
            m_Last = last;
            m_InsertPos = insert_pos;
            m_Next = next_column;
        }

        public ColumnData NextColumn {
            get { return m_Next; }
            set { m_Next = value; }
        }

        internal ColumnData FindColumn(DBChar object_name, DBChar col_name) {
            if (m_ObjectName == object_name && m_Name == col_name) {
                return this;
            }
            else {
                if (m_Next == null) {
                    return null;
                }
                else {
                    return m_Next.FindColumn(object_name, col_name);
                }
            }
        }

        /// <summary>
        /// num is the previous column's number, so the head compares col_num with 0; returns null
        /// when the chain ends without a match.
        /// </summary>
        internal ColumnData FindColumn(DBInt col_num, int num) {
            num++;
            if (col_num == (DBInt)num) {
                return this;
            }
            else {
                if (m_Next == null) {
                    return null;
                }
                else {
                    return m_Next.FindColumn(col_num, num);
                }
            }
        }

        /// <summary>
        /// Only the tail column compares its own position; each earlier column passes the tail's
        /// result back, so the call on the head answers whether the last column's insert position
        /// equals pos.
        /// </summary>
        internal bool CompareArrayPos(int pos) {
            if (m_Next != null) {
                if (!m_Next.CompareArrayPos(pos)) {
                    return false;
                }
            }
            else {
                return (m_InsertPos == pos);
            }

            return true;
        }

        public void InsertColumnData(DBDataType data) {
            // Chunks are added lazily: with 256 slots the 256th value fills slot 255 and leaves
            // m_InsertPos at 256, and only the 257th value allocates the next chunk, goes into its
            // slot 0 and sets m_InsertPos to 1.
            if (m_InsertPos >= m_array_size) {
                m_Last.Next = new ColumnArray(m_array_size);
                m_Last = m_Last.Next;
                m_InsertPos = 0;
            }
            m_Last[m_InsertPos] = data;
            m_InsertPos++;
        }

        /// <summary>
        /// Matches on column name only and throws, instead of returning null, when no column has
        /// the name.
        /// </summary>
        internal int GetColumnNumber(DBChar col_name, int num) {
            num++;
            if (Name == col_name) {
                return num;
            }
            else {
                if (m_Next == null) {
                    throw new RowSetException("Column name not found.");
                }
                else {
                    return m_Next.GetColumnNumber(col_name, num);
                }
            }
        }

        public DBChar Object { get { return m_ObjectName; } }
        public DBChar Name { get { return m_Name; } }
        public DBInt Type { get { return m_Type; } }
        public DBInt Length { get { return m_Length; } }
        internal int InsertPosition { get { return m_InsertPos; } }
        internal ColumnArray FirstArray { get { return m_First; } }
        internal ColumnArray LastArray { get { return m_Last; } }
        /// <summary>
        /// Counts this column and all after it by recursion, so on the head it gives the row set's
        /// column count including INTERNAL_ID.
        /// </summary>
        public int NumColumns { get { if (m_Next != null) { return 1 + m_Next.NumColumns; } else { return 1; } } }

        internal ColumnData ShallowCopy() {
            return new ColumnData(m_array_size, m_ObjectName, m_Name, m_Type, m_Length, this.FirstArray, this.LastArray, this.InsertPosition, this.NextColumn);
        }
    }

    /// <summary>
    /// A fixed-size block of values with a link to the next block; unwritten slots stay null, which
    /// Cursor.End reads as no row.
    /// </summary>
    internal class ColumnArray {
        private DBDataType[] m_array;
        private ColumnArray m_next;

        public ColumnArray(int size) {
            m_array = new DBDataType[size];
        }

        /// <summary>
        /// Out-of-range indexes throw RowSetException rather than the runtime's own index
        /// exception.
        /// </summary>
        public DBDataType this[int index] {
            get {
                if (index >= m_array.Length || index < 0) {
                    throw new RowSetException("Index out of range");
                }
                return m_array[index];
            }
            set {
                if (index >= m_array.Length || index < 0) {
                    throw new RowSetException("Index out of range");
                }
                m_array[index] = value;
            }
        }

        public ColumnArray Next {
            get { return m_next; }
            set { m_next = value; }
        }
    }
}
