namespace SimpleDBViewer
{
    /// <summary>
    /// A table column as read from information_schema by RecordEditForm.
    /// </summary>
    public class ColumnInfo
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string UdtName { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsPrimaryKey { get; set; }
    }
}
