namespace SimpleDBViewer
{
    /// <summary>
    /// An entry of a look-up list. A null Id is the "— не выбрано —" placeholder.
    /// </summary>
    public class ComboItem
    {
        private readonly string title;

        public ComboItem(int? id, string title)
        {
            Id = id;
            this.title = title;
        }

        public int? Id { get; private set; }

        public override string ToString()
        {
            return title;
        }
    }
}
