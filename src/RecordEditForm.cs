/*
 * Shows a dialog that inserts or updates one row of a PostgreSQL table and builds its input fields
 * from the table's column metadata at run time. The data constructor reads the columns from
 * information_schema. It creates one editor per column (check box, date picker, lookup combo,
 * fixed-value combo or text box) and records each pair in bindings. That list is the only state
 * shared by the loading, validation and saving code. On Save, the inputs are validated first. Then
 * app_users rows go through a dedicated statement and other tables through a generated insert or
 * update. DialogResult becomes OK only after the statement succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Npgsql;
using System.Text.RegularExpressions;

namespace SimpleDBViewer
{
    public class RecordEditForm : Form
    {
        /// <summary>
        /// Every query opens its own connection from this string, so each lookup combo and each
        /// save uses a separate connection. The parameterless constructor leaves it empty.
        /// </summary>
        private readonly string connectionString;
        private readonly TableInfo table;
        /// <summary>
        /// The row being edited, or null for a new record. Editors take their starting values from
        /// it, and the update's WHERE clause uses its primary key value as it was when the form
        /// opened.
        /// </summary>
        private readonly DataRow row;
        private readonly bool isEdit;
        /// <summary>
        /// One entry per editor, in column order. SaveAppUser looks entries up by column name, and
        /// the password entry is the one with IsPasswordField set.
        /// </summary>
        private readonly List<FieldBinding> bindings = new List<FieldBinding>();

        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Panel pnlFooter;
        private Button btnSave;
        private Button btnCancel;
        private FlowLayoutPanel fieldsPanel;

        /// <summary>
        /// Builds only the layout. Table stays null here, so PrepareWindow and LoadFields are not
        /// called, since both read it.
        /// </summary>
        public RecordEditForm()
        {
            connectionString = string.Empty;
            table = null;
            row = null;
            isEdit = false;
            InitializeComponent();
        }

        public RecordEditForm(string connectionString, TableInfo table, DataRow row)
        {
            this.connectionString = connectionString;
            this.table = table;
            this.row = row;
            this.isEdit = row != null;

            // InitializeComponent has to run first because PrepareWindow writes to lblTitle and
            // LoadFields adds panels to fieldsPanel, and both controls are created there.
            InitializeComponent();
            PrepareWindow();
            LoadFields();
        }

        private void PrepareWindow()
        {
            // The caption prefix follows isEdit. Passing a row gives "Изменить: " plus the display
            // name, and passing null gives "Добавить: ".
            Text = (isEdit ? "Изменить: " : "Добавить: ") + table.DisplayName;
            lblTitle.Text = table.DisplayName;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel also has DialogResult.Cancel set in InitializeComponent. The handler sets
            // it again and closes the form explicitly.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void LoadFields()
        {
            List<ColumnInfo> columns = GetColumns();

            foreach (ColumnInfo column in columns)
            {
                // The primary key gets no editor, so it is never written. Updates cannot change
                // it, and inserts leave its value to the database. The comparison ignores case, so
                // "ID" matches "id".
                if (string.Equals(column.Name, table.PrimaryKey, StringComparison.OrdinalIgnoreCase))
                    continue;

                // For app_users the stored hash column is replaced by a plain password box. Its
                // input is handled only by the password-specific code in validation and in
                // SaveAppUser.
                if (table.Name == "app_users" && column.Name == "password_hash")
                {
                    AddPasswordField();
                    continue;
                }

                AddColumnField(column);
            }
        }

        /// <summary>
        /// Returns the table's columns in ordinal order. information_schema reports is_nullable and
        /// is_identity as the text "YES" or "NO", which is why those two fields are set by string
        /// comparison.
        /// </summary>
        private List<ColumnInfo> GetColumns()
        {
            List<ColumnInfo> result = new List<ColumnInfo>();

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                // The EXISTS subquery marks a column as part of the primary key by matching it
                // against the attributes of the table's primary index. If to_regclass cannot
                // resolve the qualified name, it yields null, so no index matches and every column
                // reads as false.
                string sql = @"
                    select c.column_name,
                           c.data_type,
                           c.udt_name,
                           c.is_nullable,
                           c.is_identity,
                           exists (
                               select 1
                               from pg_index i
                               join pg_attribute a on a.attrelid = i.indrelid and a.attnum = any(i.indkey)
                               where i.indrelid = to_regclass(@qualified_table_name)
                                 and i.indisprimary
                                 and a.attname = c.column_name
                           ) as is_primary_key
                    from information_schema.columns c
                    where c.table_schema = @table_schema
                      and c.table_name = @table_name
                    order by c.ordinal_position;";

                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                {
                    // Schema and table name filter information_schema as plain text, while the
                    // string from MainForm.FullName goes only to to_regclass inside the subquery.
                    cmd.Parameters.AddWithValue("@table_schema", MainForm.DbSchema);
                    cmd.Parameters.AddWithValue("@table_name", table.Name);
                    cmd.Parameters.AddWithValue("@qualified_table_name", MainForm.FullName(table.Name));

                    using (NpgsqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            result.Add(new ColumnInfo
                            {
                                Name = dr["column_name"].ToString(),
                                DataType = dr["data_type"].ToString(),
                                UdtName = dr["udt_name"].ToString(),
                                IsNullable = dr["is_nullable"].ToString() == "YES",
                                IsIdentity = dr["is_identity"].ToString() == "YES",
                                IsPrimaryKey = Convert.ToBoolean(dr["is_primary_key"])
                            });
                        }
                    }
                }
            }

            return result;
        }

        private void AddPasswordField()
        {
            // On edit, the caption tells the user that a blank box keeps the current password.
            Panel panel = CreateFieldPanel("Пароль" + (isEdit ? " (оставьте пустым, чтобы не менять)" : ""));
            TextBox txt = new TextBox
            {
                Location = new Point(160, 0),
                Width = 290,
                PasswordChar = '•',
                BorderStyle = BorderStyle.FixedSingle
            };
            panel.Controls.Add(txt);
            fieldsPanel.Controls.Add(panel);

            // The synthetic column carries the name password_hash and is not nullable on insert.
            // Validation skips it through IsPasswordField before any nullability check.
            bindings.Add(new FieldBinding
            {
                Column = new ColumnInfo { Name = "password_hash", DataType = "text", UdtName = "text", IsNullable = isEdit },
                Control = txt,
                IsPasswordField = true
            });
        }

        /// <summary>
        /// Each editor sits at x = 160 inside its panel, to the right of the 150-pixel label that
        /// CreateFieldPanel places at x = 0.
        /// </summary>
        private void AddColumnField(ColumnInfo column)
        {
            Panel panel = CreateFieldPanel(GetLabelText(column));
            Control editor = CreateEditor(column);

            panel.Controls.Add(editor);
            fieldsPanel.Controls.Add(panel);

            bindings.Add(new FieldBinding
            {
                Column = column,
                Control = editor,
                IsPasswordField = false
            });
        }

        private Panel CreateFieldPanel(string labelText)
        {
            // The 8-pixel bottom margin spaces the panels, which fieldsPanel stacks top-down
            // without wrapping.
            Panel panel = new Panel
            {
                Width = 455,
                Height = 58,
                Margin = new Padding(0, 0, 0, 8)
            };

            Label label = new Label
            {
                Text = labelText,
                Location = new Point(0, 0),
                Size = new Size(150, 24),
                ForeColor = Color.FromArgb(51, 65, 85),
                TextAlign = ContentAlignment.MiddleLeft
            };

            panel.Controls.Add(label);
            return panel;
        }

        /// <summary>
        /// Maps a column name to the Russian caption used both on the form and in validation
        /// messages. A name that is not in the table falls back to the raw column name, so an
        /// unknown column still gets a visible label.
        /// </summary>
        private string GetLabelText(ColumnInfo column)
        {
            Dictionary<string, string> names = new Dictionary<string, string>
            {
                { "school_name", "Название" },
                { "address", "Адрес" },
                { "phone", "Телефон" },
                { "school_id", "Автошкола" },
                { "last_name", "Фамилия" },
                { "first_name", "Имя" },
                { "middle_name", "Отчество" },
                { "license_number", "Номер удостоверения" },
                { "birth_date", "Дата рождения" },
                { "route_name", "Маршрут" },
                { "start_address", "Начальный адрес" },
                { "end_address", "Конечный адрес" },
                { "difficulty", "Сложность" },
                { "rank_name", "Звание" },
                { "position_name", "Должность" },
                { "driver_id", "Водитель" },
                { "route_id", "Маршрут" },
                { "inspector_id", "Инспектор" },
                { "exam_date", "Дата экзамена" },
                { "result", "Результат" },
                { "officer_id", "Сотрудник" },
                { "issue_date", "Дата выдачи" },
                { "category", "Категория" },
                { "login", "Логин" },
                { "role", "Роль" },
                { "is_active", "Активен" },
                { "instructor_id", "Инструктор" }
            };

            return names.ContainsKey(column.Name) ? names[column.Name] : column.Name;
        }

        private Control CreateEditor(ColumnInfo column)
        {
            // For a new record, or a column the loaded row lacks, the value is DBNull and every
            // editor starts blank or at its default.
            object value = isEdit && row.Table.Columns.Contains(column.Name)
                ? row[column.Name]
                : DBNull.Value;

            // The editor type is chosen in a fixed order: boolean, date, lookup column,
            // fixed-value column, then text box. A column matching an earlier test never reaches a
            // later one.
            if (column.UdtName == "bool" || column.DataType == "boolean")
            {
                return new CheckBox
                {
                    Location = new Point(160, 6),
                    Width = 290,
                    Checked = value != DBNull.Value && Convert.ToBoolean(value)
                };
            }

            if (column.DataType == "date" || column.UdtName == "date")
            {
                DateTimePicker picker = new DateTimePicker
                {
                    Location = new Point(160, 0),
                    Width = 290,
                    Format = DateTimePickerFormat.Short,
                    ShowCheckBox = column.IsNullable
                };

                if (value != DBNull.Value)
                {
                    picker.Value = Convert.ToDateTime(value);
                    picker.Checked = true;
                }
                else if (column.IsNullable)
                {
                    picker.Checked = false;
                }

                return picker;
            }

            // A null result means the column name has no lookup query. An empty list is not null,
            // so a lookup column whose source table is empty still gets a combo, just with no rows
            // (apart from the placeholder on nullable columns).
            List<ComboItem> items = LoadForeignKeyItems(column);
            if (items != null)
            {
                ComboBox combo = new ComboBox
                {
                    Location = new Point(160, 0),
                    Width = 290,
                    DropDownStyle = ComboBoxStyle.DropDownList
                };

                foreach (ComboItem item in items)
                    combo.Items.Add(item);

                if (value != DBNull.Value)
                {
                    // The stored key is compared with each item's Id. If nothing matches,
                    // SelectedIndex stays -1 and the fallback below applies.
                    int selectedId = Convert.ToInt32(value);
                    for (int i = 0; i < combo.Items.Count; i++)
                    {
                        ComboItem item = (ComboItem)combo.Items[i];
                        if (item.Id.HasValue && item.Id.Value == selectedId)
                        {
                            combo.SelectedIndex = i;
                            break;
                        }
                    }
                }

                // This fallback selects the first item. On a nullable column that is the "— не
                // выбрано —" placeholder. On a required column it is the first referenced row, so
                // a new record starts with that row preselected.
                if (combo.SelectedIndex < 0 && combo.Items.Count > 0)
                    combo.SelectedIndex = 0;

                return combo;
            }

            List<string> fixedValues = GetFixedValues(column);
            if (fixedValues != null)
            {
                ComboBox fixedCombo = new ComboBox
                {
                    Location = new Point(160, 0),
                    Width = 290,
                    DropDownStyle = ComboBoxStyle.DropDownList
                };

                foreach (string x in fixedValues)
                    fixedCombo.Items.Add(x);

                // A stored text that is not among the fixed values leaves nothing selected, so the
                // next check falls back to the first value in the list.
                if (value != DBNull.Value)
                    fixedCombo.SelectedItem = value.ToString();

                if (fixedCombo.SelectedIndex < 0 && fixedCombo.Items.Count > 0)
                    fixedCombo.SelectedIndex = 0;

                return fixedCombo;
            }

            // Any other column, including integer columns, is edited as text. GetValue converts
            // the text back when saving.
            TextBox txt = new TextBox
            {
                Location = new Point(160, 0),
                Width = 290,
                BorderStyle = BorderStyle.FixedSingle,
                Text = value == DBNull.Value ? "" : value.ToString(),
                MaxLength = GetMaxLength(column)
            };

            return txt;
        }

        /// <summary>
        /// Keyed only by column name, so the same choices apply to that column name in every table.
        /// The chosen string is stored as is, because GetValue returns the selected item's text.
        /// </summary>
        private List<string> GetFixedValues(ColumnInfo column)
        {
            if (column.Name == "role")
                return new List<string> { "admin", "user" };

            if (column.Name == "result")
                return new List<string> { "сдан", "не сдан" };

            if (column.Name == "difficulty")
                return new List<string> { "легкий", "средний", "сложный" };

            if (column.Name == "category")
                return new List<string> { "A", "A1", "B", "B1", "C", "C1", "D", "D1", "BE", "CE", "DE" };

            if (column.Name == "rank_name")
                return new List<string> { "лейтенант", "старший лейтенант", "капитан", "майор", "подполковник" };

            if (column.Name == "position_name")
                return new List<string> { "инспектор регистрационно-экзаменационного отдела", "старший инспектор", "специалист по выдаче удостоверений", "начальник регистрационно-экзаменационного отдела" };

            return null;
        }

        /// <summary>
        /// Picks a fixed lookup query by column name. Each query returns an id and a display title,
        /// and concat_ws joins the name parts with spaces while skipping null parts.
        /// </summary>
        private List<ComboItem> LoadForeignKeyItems(ColumnInfo column)
        {
            string sql = null;

            if (column.Name == "school_id")
                sql = "select school_id as id, school_name as title from dorritia_vs.driving_schools order by school_name";
            else if (column.Name == "instructor_id")
                sql = "select instructor_id as id, concat_ws(' ', last_name, first_name, middle_name) as title from dorritia_vs.instructors order by last_name, first_name";
            else if (column.Name == "driver_id")
                sql = "select driver_id as id, concat_ws(' ', last_name, first_name, middle_name) as title from dorritia_vs.drivers order by last_name, first_name";
            else if (column.Name == "route_id")
                sql = "select route_id as id, route_name as title from dorritia_vs.exam_routes order by route_name";
            else if (column.Name == "inspector_id")
                sql = "select inspector_id as id, concat_ws(' ', last_name, first_name, middle_name) as title from dorritia_vs.traffic_inspectors order by last_name, first_name";
            else if (column.Name == "officer_id")
                sql = "select officer_id as id, concat_ws(' ', last_name, first_name, middle_name) as title from dorritia_vs.traffic_officers order by last_name, first_name";

            if (sql == null)
                return null;

            List<ComboItem> items = new List<ComboItem>();

            // The placeholder has a null Id. IsEmptyControl treats it as empty, and GetValue turns
            // it into DBNull.
            if (column.IsNullable)
                items.Add(new ComboItem(null, "— не выбрано —"));

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                using (NpgsqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Ids are read with Convert.ToInt32, the same conversion CreateEditor uses
                        // when it matches the stored key.
                        items.Add(new ComboItem(Convert.ToInt32(dr["id"]), dr["title"].ToString()));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Limits text-box input by column name. Columns not in the table get 300, and so do
        /// integer columns shown as text.
        /// </summary>
        private int GetMaxLength(ColumnInfo column)
        {
            Dictionary<string, int> limits = new Dictionary<string, int>
            {
                { "school_name", 150 },
                { "phone", 25 },
                { "last_name", 80 },
                { "first_name", 80 },
                { "middle_name", 80 },
                { "license_number", 30 },
                { "route_name", 120 },
                { "difficulty", 30 },
                { "rank_name", 80 },
                { "position_name", 120 },
                { "result", 20 },
                { "category", 10 },
                { "login", 80 }
            };

            return limits.ContainsKey(column.Name) ? limits[column.Name] : 300;
        }

        /// <summary>
        /// Checks bindings in form order and stops at the first problem by throwing
        /// ArgumentException. BtnSave_Click shows that message, and nothing has been written at
        /// that point.
        /// </summary>
        private void ValidateUserInput()
        {
            foreach (FieldBinding binding in bindings)
            {
                ColumnInfo column = binding.Column;

                if (binding.IsPasswordField)
                {
                    string password = GetPasswordValue();
                    // A password of only spaces counts as blank. A non-blank password is measured
                    // as typed, so "ab  " has length 4 and passes.
                    if (!isEdit && string.IsNullOrWhiteSpace(password))
                        throw new ArgumentException("Введите пароль для нового пользователя.");

                    if (!string.IsNullOrWhiteSpace(password) && password.Length < 4)
                        throw new ArgumentException("Пароль должен содержать минимум 4 символа.");

                    continue;
                }

                // Required fields are checked before format, so a blank required field reports
                // "Заполните обязательное поле" and never reaches the format rules.
                if (!column.IsNullable && IsEmptyControl(binding.Control))
                    throw new ArgumentException("Заполните обязательное поле: " + GetLabelText(column) + ".");

                ValidateColumnFormat(binding);
            }
        }

        /// <summary>
        /// A control is empty when it holds no usable value. For a text box that means whitespace
        /// only. For a combo it means no selection or the null-Id placeholder. For a picker it
        /// means its null check box is unchecked. Check boxes and fixed-string selections are never
        /// empty.
        /// </summary>
        private bool IsEmptyControl(Control control)
        {
            if (control is TextBox)
                return string.IsNullOrWhiteSpace(((TextBox)control).Text);

            if (control is ComboBox)
            {
                ComboBox box = (ComboBox)control;
                if (box.SelectedItem == null) return true;
                if (box.SelectedItem is ComboItem) return ((ComboItem)box.SelectedItem).Id == null;
                return false;
            }

            if (control is DateTimePicker)
            {
                DateTimePicker picker = (DateTimePicker)control;
                return picker.ShowCheckBox && !picker.Checked;
            }

            return false;
        }

        /// <summary>
        /// Applies format rules chosen by column name to the control's trimmed text. Blank text
        /// returns at once, because an optional field may stay empty.
        /// </summary>
        private void ValidateColumnFormat(FieldBinding binding)
        {
            ColumnInfo column = binding.Column;
            string text = GetControlText(binding.Control).Trim();

            if (string.IsNullOrWhiteSpace(text))
                return;

            // Cyrillic and Latin letters, any whitespace and hyphens are allowed. Ё and ё are
            // listed separately because they fall outside the А-я range.
            if ((column.Name == "last_name" || column.Name == "first_name" || column.Name == "middle_name")
                && !Regex.IsMatch(text, @"^[А-Яа-яЁёA-Za-z\s\-]+$"))
                throw new ArgumentException(GetLabelText(column) + " может содержать только буквы, пробелы и дефис.");

            // An optional leading plus is followed by 7 to 25 digits, spaces, hyphens or
            // parentheses. For example, "+7 (900) 123-45-67" leaves 17 such characters after the
            // plus and passes.
            if (column.Name == "phone" && !Regex.IsMatch(text, @"^\+?[0-9\s\-\(\)]{7,25}$"))
                throw new ArgumentException("Телефон можно вводить только цифрами, пробелами, скобками, дефисом и знаком +.");

            if (column.Name == "login" && !Regex.IsMatch(text, @"^[A-Za-z0-9_.\-]{3,80}$"))
                throw new ArgumentException("Логин должен содержать 3–80 символов: латинские буквы, цифры, точка, дефис или подчёркивание.");

            if (column.Name == "license_number" && !Regex.IsMatch(text, @"^[A-Za-zА-Яа-яЁё0-9\-\/]{3,30}$"))
                throw new ArgumentException("Номер удостоверения может содержать буквы, цифры, дефис и символ /.");

            // Runs only when the picker holds a date, because a nullable picker left unchecked
            // already returned as blank. A date exactly 16 years before today passes, and one day
            // later fails.
            if (column.Name == "birth_date" && binding.Control is DateTimePicker)
            {
                DateTimePicker picker = (DateTimePicker)binding.Control;
                if (picker.Value.Date > DateTime.Today.AddYears(-16))
                    throw new ArgumentException("Водителю должно быть не меньше 16 лет.");
            }
        }

        /// <summary>
        /// Returns the text that format validation tests. Combos give their selected item's
        /// ToString, and controls of other kinds give "".
        /// </summary>
        private string GetControlText(Control control)
        {
            if (control is TextBox)
                return ((TextBox)control).Text;

            if (control is ComboBox && ((ComboBox)control).SelectedItem != null)
                return ((ComboBox)control).SelectedItem.ToString();

            // The date text is only tested here for blankness, so its format does not matter. An
            // unchecked picker of a nullable column holds no date, so its text is blank.
            if (control is DateTimePicker)
                return IsEmptyControl(control) ? "" : ((DateTimePicker)control).Value.ToShortDateString();

            return "";
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation must come first, because the save methods assume its checks have
                // passed.
                ValidateUserInput();

                // The app_users branch is needed because its password and role have to be written
                // through database expressions that the generic statement cannot produce.
                if (table.Name == "app_users")
                    SaveAppUser();
                else
                    SaveGenericRecord();

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Any failure in validation, value conversion or the database lands here. The form
                // stays open with the user's input so it can be corrected and saved again.
                MessageBox.Show(AppError.ToUserMessage(ex, "Не удалось сохранить запись."), "Ошибка сохранения", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Before an insert, moves the primary key's owned sequence past the current maximum key.
        /// For example, with a maximum id of 41, setval(seq, 42, false) makes the next generated
        /// value exactly 42. An empty table gives 0 + 1 = 1.
        /// </summary>
        private void EnsureIdentitySequenceIfNeeded(NpgsqlConnection connection)
        {
            // A table without a primary key, or a key with no sequence attached, is left
            // untouched.
            if (string.IsNullOrWhiteSpace(table.PrimaryKey))
                return;

            string qualifiedName = MainForm.DbSchema + "." + table.Name;
            string seqName = null;

            // Both parameters are cast to text so the call resolves to
            // pg_get_serial_sequence(text, text). The function returns null when the column owns
            // no sequence.
            string findSequenceSql = "select pg_get_serial_sequence(cast(@table_name as text), cast(@column_name as text));";
            using (NpgsqlCommand findCmd = new NpgsqlCommand(findSequenceSql, connection))
            {
                findCmd.Parameters.AddWithValue("@table_name", qualifiedName);
                findCmd.Parameters.AddWithValue("@column_name", table.PrimaryKey);

                object found = findCmd.ExecuteScalar();
                if (found != null && found != DBNull.Value)
                    seqName = found.ToString();
            }

            if (string.IsNullOrWhiteSpace(seqName))
                return;

            // The false argument to setval marks the value as not yet used, so the next nextval
            // returns it rather than the value after it.
            string fixSequenceSql =
                "select setval(" +
                "cast(cast(@sequence_name as text) as regclass), " +
                "coalesce((select max(" + MainForm.Quote(table.PrimaryKey) + ") from " + MainForm.FullName(table.Name) + "), 0) + 1, " +
                "false);";

            using (NpgsqlCommand fixCmd = new NpgsqlCommand(fixSequenceSql, connection))
            {
                fixCmd.Parameters.AddWithValue("@sequence_name", seqName);
                fixCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes every binding as one column, using the parameter "@" plus the column name, and
        /// then issues either an update by primary key or an insert. The same connection is used
        /// for DbAppContext.Apply, the sequence adjustment, the statement and the audit call, in
        /// that order.
        /// </summary>
        private void SaveGenericRecord()
        {
            List<string> columns = new List<string>();
            List<string> parameters = new List<string>();
            List<string> updates = new List<string>();

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                DbAppContext.Apply(conn);
                if (!isEdit)
                    EnsureIdentitySequenceIfNeeded(conn);

                using (NpgsqlCommand cmd = new NpgsqlCommand())
                {
                    cmd.Connection = conn;

                    foreach (FieldBinding binding in bindings)
                    {
                        // GetValue can throw here. For example, int.Parse fails on non-numeric
                        // text in an integer column, and text outside the Int32 range gives an
                        // OverflowException. The save handler reports both.
                        object value = GetValue(binding);
                        string paramName = "@" + binding.Column.Name;

                        columns.Add(MainForm.Quote(binding.Column.Name));
                        parameters.Add(paramName);
                        updates.Add(MainForm.Quote(binding.Column.Name) + " = " + paramName);

                        cmd.Parameters.AddWithValue(paramName, value ?? DBNull.Value);
                    }

                    if (isEdit)
                    {
                        string sql = "update " + MainForm.FullName(table.Name) +
                                     " set " + string.Join(", ", updates.ToArray()) +
                                     " where " + MainForm.Quote(table.PrimaryKey) + " = @pk";

                        cmd.CommandText = sql;
                        // The key comes from the loaded row, so the update targets the record that
                        // was opened even though the key column has no editor.
                        cmd.Parameters.AddWithValue("@pk", row[table.PrimaryKey]);
                    }
                    else
                    {
                        string sql = "insert into " + MainForm.FullName(table.Name) +
                                     " (" + string.Join(", ", columns.ToArray()) + ")" +
                                     " values (" + string.Join(", ", parameters.ToArray()) + ")";

                        cmd.CommandText = sql;
                    }

                    cmd.ExecuteNonQuery();
                    // MarkLatestAuditLogin receives the table name and the edited key, or null
                    // after an insert. It runs on the same connection as the statement.
                    DbAppContext.MarkLatestAuditLogin(conn, table.Name, isEdit ? row[table.PrimaryKey] : null);
                }
            }
        }

        /// <summary>
        /// Saves an app_users row with explicit SQL. Values are read from bindings by column name.
        /// A column with no binding reads as "" for text and combos and as DBNull for other values,
        /// and the login check below then rejects an empty login.
        /// </summary>
        private void SaveAppUser()
        {
            string login = GetTextValue("login");
            string password = GetPasswordValue();
            string role = GetComboValue("role");
            object isActive = GetColumnValue("is_active");
            object instructorId = GetColumnValue("instructor_id");
            object driverId = GetColumnValue("driver_id");

            if (string.IsNullOrWhiteSpace(login))
                throw new Exception("Логин не может быть пустым.");

            if (!isEdit && string.IsNullOrWhiteSpace(password))
                throw new Exception("Для нового пользователя нужно указать пароль.");

            // Важное правило безопасности:
            // администратор не привязывается к одному водителю и видит всё;
            // обычный пользователь должен быть привязан к водителю, иначе сможет видеть чужие данные.
            if (role == "admin")
                driverId = DBNull.Value;

            // GetColumnValue never returns null, so DBNull is the case that matters. It appears
            // when the placeholder is selected or the form has no driver_id field.
            if (role == "user" && (driverId == null || driverId == DBNull.Value))
                throw new Exception("Для обычного пользователя нужно выбрать водителя. Так пользователь будет видеть только свои данные.");

            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();
                DbAppContext.Apply(conn);
                if (!isEdit)
                    EnsureIdentitySequenceIfNeeded(conn);

                using (NpgsqlCommand cmd = new NpgsqlCommand())
                {
                    cmd.Connection = conn;
                    // These parameters are shared by all three statements, while @password is
                    // added only to the statements that reference it.
                    cmd.Parameters.AddWithValue("@login", login);
                    cmd.Parameters.AddWithValue("@role", role);
                    cmd.Parameters.AddWithValue("@is_active", isActive ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@instructor_id", instructorId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@driver_id", driverId ?? DBNull.Value);

                    if (isEdit)
                    {
                        // A blank or whitespace-only password on edit selects the statement that
                        // leaves password_hash unchanged.
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            cmd.CommandText = @"
                                update dorritia_vs.app_users
                                set login = @login,
                                    role = cast(@role as dorritia_vs.app_role),
                                    is_active = @is_active,
                                    instructor_id = @instructor_id,
                                    driver_id = @driver_id
                                where user_id = @user_id;";
                        }
                        else
                        {
                            // Пароль хранится только в виде хеша, поэтому при изменении вызываем fn_hash_password(@password).
                            cmd.CommandText = @"
                                update dorritia_vs.app_users
                                set login = @login,
                                    password_hash = dorritia_vs.fn_hash_password(cast(@password as text)),
                                    role = cast(@role as dorritia_vs.app_role),
                                    is_active = @is_active,
                                    instructor_id = @instructor_id,
                                    driver_id = @driver_id
                                where user_id = @user_id;";
                            cmd.Parameters.AddWithValue("@password", password);
                        }
                        // The WHERE clause names user_id directly, but the value is read through
                        // table.PrimaryKey.
                        cmd.Parameters.AddWithValue("@user_id", row[table.PrimaryKey]);
                    }
                    else
                    {
                        // При создании нового пользователя также сохраняем только хеш пароля.
                        cmd.CommandText = @"
                            insert into dorritia_vs.app_users(login, password_hash, role, is_active, instructor_id, driver_id)
                            values (@login, dorritia_vs.fn_hash_password(cast(@password as text)), cast(@role as dorritia_vs.app_role), @is_active, @instructor_id, @driver_id);";
                        cmd.Parameters.AddWithValue("@password", password);
                    }

                    cmd.ExecuteNonQuery();
                    DbAppContext.MarkLatestAuditLogin(conn, table.Name, isEdit ? row[table.PrimaryKey] : null);
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text of the first text box bound to the column, or "" when there is
        /// none.
        /// </summary>
        private string GetTextValue(string columnName)
        {
            foreach (FieldBinding binding in bindings)
                if (binding.Column.Name == columnName && binding.Control is TextBox)
                    return ((TextBox)binding.Control).Text.Trim();
            return "";
        }

        /// <summary>
        /// Unlike the other readers, this one does not trim, so leading and trailing spaces become
        /// part of the password that is sent.
        /// </summary>
        private string GetPasswordValue()
        {
            foreach (FieldBinding binding in bindings)
                if (binding.IsPasswordField && binding.Control is TextBox)
                    return ((TextBox)binding.Control).Text;
            return "";
        }

        /// <summary>
        /// Returns the selected item's text. For fixed-value combos such as role, that is the
        /// stored string itself.
        /// </summary>
        private string GetComboValue(string columnName)
        {
            foreach (FieldBinding binding in bindings)
            {
                if (binding.Column.Name == columnName && binding.Control is ComboBox)
                {
                    ComboBox combo = (ComboBox)binding.Control;
                    return combo.SelectedItem == null ? "" : combo.SelectedItem.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns DBNull when the column has no binding, for example when a table lacks
        /// instructor_id.
        /// </summary>
        private object GetColumnValue(string columnName)
        {
            foreach (FieldBinding binding in bindings)
            {
                if (binding.Column.Name == columnName)
                    return GetValue(binding);
            }
            return DBNull.Value;
        }

        /// <summary>
        /// Converts an editor's state into the parameter value that gets written. A text box gives
        /// trimmed text, DBNull for a blank nullable column, or an Int32 for integer types, so " 42
        /// " becomes 42. A check box gives a bool, a picker gives the date part or DBNull, and a
        /// combo gives the item's Id, the selected string, or DBNull.
        /// </summary>
        private object GetValue(FieldBinding binding)
        {
            ColumnInfo column = binding.Column;
            Control control = binding.Control;

            if (control is TextBox)
            {
                string text = ((TextBox)control).Text.Trim();

                if (string.IsNullOrEmpty(text) && column.IsNullable)
                    return DBNull.Value;

                // Every integer type, including int8 and int2, is parsed as Int32, and blank text
                // in a required integer column would throw here. Validation normally blocks that
                // case first.
                if (column.UdtName == "int4" || column.UdtName == "int2" || column.UdtName == "int8" || column.DataType.Contains("integer"))
                    return int.Parse(text);

                return text;
            }

            if (control is CheckBox)
                return ((CheckBox)control).Checked;

            if (control is DateTimePicker)
            {
                DateTimePicker picker = (DateTimePicker)control;
                if (picker.ShowCheckBox && !picker.Checked)
                    return DBNull.Value;
                // Only the date part is kept, so the time of day that the picker carries is never
                // written.
                return picker.Value.Date;
            }

            if (control is ComboBox)
            {
                ComboBox combo = (ComboBox)control;

                if (combo.SelectedItem is ComboItem)
                {
                    ComboItem item = (ComboItem)combo.SelectedItem;
                    return item.Id.HasValue ? (object)item.Id.Value : DBNull.Value;
                }

                // A required fixed-value column with nothing selected yields "" instead of DBNull.
                if (combo.SelectedItem == null)
                    return column.IsNullable ? (object)DBNull.Value : "";

                return combo.SelectedItem.ToString();
            }

            return DBNull.Value;
        }

        private void fieldsPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Освобождает используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitle = new Label();
            pnlFooter = new Panel();
            btnCancel = new Button();
            btnSave = new Button();
            fieldsPanel = new FlowLayoutPanel();
            pnlFooter.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.BackColor = Color.FromArgb(30, 58, 84);
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            lblTitle.ForeColor = Color.White;
            lblTitle.Location = new Point(0, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Padding = new Padding(22, 0, 0, 0);
            lblTitle.Size = new Size(520, 56);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Запись";
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlFooter
            // 
            pnlFooter.BackColor = Color.FromArgb(248, 250, 252);
            pnlFooter.Controls.Add(btnCancel);
            pnlFooter.Controls.Add(btnSave);
            pnlFooter.Dock = DockStyle.Bottom;
            pnlFooter.Location = new Point(0, 548);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new Size(520, 72);
            pnlFooter.TabIndex = 2;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.BackColor = Color.FromArgb(226, 232, 240);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            btnCancel.ForeColor = Color.FromArgb(51, 65, 85);
            btnCancel.Location = new Point(372, 17);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(124, 38);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnSave
            // 
            btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSave.BackColor = Color.FromArgb(37, 99, 235);
            btnSave.FlatAppearance.BorderSize = 0;
            btnSave.FlatStyle = FlatStyle.Flat;
            btnSave.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            btnSave.ForeColor = Color.White;
            btnSave.Location = new Point(238, 17);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(124, 38);
            btnSave.TabIndex = 0;
            btnSave.Text = "Сохранить";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += BtnSave_Click;
            // 
            // fieldsPanel
            // 
            fieldsPanel.AutoScroll = true;
            fieldsPanel.BackColor = Color.White;
            fieldsPanel.Dock = DockStyle.Fill;
            fieldsPanel.FlowDirection = FlowDirection.TopDown;
            fieldsPanel.Location = new Point(0, 56);
            fieldsPanel.Name = "fieldsPanel";
            fieldsPanel.Padding = new Padding(22);
            fieldsPanel.Size = new Size(520, 492);
            fieldsPanel.TabIndex = 1;
            fieldsPanel.WrapContents = false;
            fieldsPanel.Paint += fieldsPanel_Paint;
            // 
            // RecordEditForm
            // 
            AcceptButton = btnSave;
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = btnCancel;
            ClientSize = new Size(520, 620);
            Controls.Add(fieldsPanel);
            Controls.Add(pnlFooter);
            Controls.Add(lblTitle);
            Font = new Font("Segoe UI", 9.5F);
            MinimumSize = new Size(480, 520);
            Name = "RecordEditForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Запись";
            pnlFooter.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
