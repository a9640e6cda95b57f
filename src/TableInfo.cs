namespace SimpleDBViewer
{
    /// <summary>
    /// A section of the main window: the table behind it, its caption and its key column.
    /// </summary>
    public class TableInfo
    {
        public TableInfo(string name, string displayName, string primaryKey, bool isReadOnly = false)
        {
            Name = name;
            DisplayName = displayName;
            PrimaryKey = primaryKey;
            IsReadOnly = isReadOnly;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string PrimaryKey { get; private set; }
        public bool IsReadOnly { get; private set; }

        // The sections combo box shows the caption.
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
