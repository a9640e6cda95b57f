using System.Windows.Forms;

namespace SimpleDBViewer
{
    /// <summary>
    /// Joins a column of the edited table to the editor control that holds its value.
    /// </summary>
    public class FieldBinding
    {
        public ColumnInfo Column { get; set; }
        public Control Control { get; set; }
        public bool IsPasswordField { get; set; }
    }
}
