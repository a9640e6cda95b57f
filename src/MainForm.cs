/*
 * Runs the main window of a driving-school database viewer that reads and changes PostgreSQL data
 * through Npgsql. After a session check, the constructor builds a role-dependent list of sections,
 * adjusts the controls for that role, then fills the section combo box; each change of selection
 * loads the chosen section into the upper grid using GetSelectSql and AddCurrentTableParameters.
 * Admins also get an exam search tab, where the filters feed one parameterized query, plus add,
 * edit and delete actions that reload both grids after a change. Both grids share one presentation
 * step, and either grid can be exported as a semicolon-separated CSV file.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Npgsql;

namespace SimpleDBViewer
{
    public partial class MainForm : Form
    {
        // Основная схема базы данных автошколы.
        public const string DbSchema = "dorritia_vs";

        /// <summary>
        /// Section chosen in cmbTables, or null before the first selection; the CRUD handlers and
        /// the button state read it.
        /// </summary>
        private TableInfo currentTable;
        /// <summary>
        /// Result of the latest section load; it is replaced on each load and is the data source of
        /// dgvTables.
        /// </summary>
        private DataTable currentTableData;
        /// <summary>
        /// Result of the latest exam search; it is replaced on each search and is the data source
        /// of dgvSearch.
        /// </summary>
        private DataTable currentSearchData;

        /// <summary>
        /// The order of the steps matters: permissions need the controls created by
        /// InitializeComponent, and LoadInitialData must come last because selecting the first
        /// combo item is what triggers the first table load.
        /// </summary>
        public MainForm()
        {
            // In the designer there is no session, so this flag skips both the login check and all
            // database work.
            bool isDesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            if (!isDesignMode && !UserSession.IsLoggedIn)
            {
                // Without a logged-in user the form warns, closes itself and returns before any
                // control is created or any query runs.
                MessageBox.Show("Сначала выполните вход в систему.", "Доступ запрещён",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
                return;
            }

            InitializeComponent();
            // The designer only needs the layout, so it stops here and never touches the session
            // or the database.
            if (isDesignMode)
                return;

            BuildTableList();
            ApplyPermissions();
            LoadInitialData();
        }

        /// <summary>
        /// Fills tableInfos with the sections that the combo box will offer. Each entry holds the
        /// table or view name, a caption and the key column; the hand-written queries in
        /// GetSelectSql are looked up by that name.
        /// </summary>
        private void BuildTableList()
        {
            // Clearing first means a repeated call replaces the list instead of adding duplicate
            // entries.
            tableInfos.Clear();

            // Non-admin users only see three personal sections, and each of them is filtered by
            // the driver linked to their account.
            if (!UserSession.IsAdmin)
            {
                tableInfos.Add(new TableInfo("personal_profile", "Мои данные", "driver_id"));
                tableInfos.Add(new TableInfo("personal_exams", "Мои экзамены", "exam_id"));
                tableInfos.Add(new TableInfo("personal_license", "Моё удостоверение", "license_id"));
                return;
            }

            tableInfos.Add(new TableInfo("driving_schools", "Автошколы", "school_id"));
            tableInfos.Add(new TableInfo("instructors", "Инструкторы", "instructor_id"));
            tableInfos.Add(new TableInfo("drivers", "Водители", "driver_id"));
            tableInfos.Add(new TableInfo("exam_routes", "Маршруты экзамена", "route_id"));
            tableInfos.Add(new TableInfo("traffic_inspectors", "Инспекторы", "inspector_id"));
            tableInfos.Add(new TableInfo("traffic_officers", "Сотрудники, выдающие права", "officer_id"));
            tableInfos.Add(new TableInfo("exams", "Экзамены", "exam_id"));
            tableInfos.Add(new TableInfo("licenses", "Водительские удостоверения", "license_id"));
            tableInfos.Add(new TableInfo("app_users", "Пользователи приложения", "user_id"));
            // This entry is the only one built with the extra fourth argument.
            tableInfos.Add(new TableInfo("audit_log", "Журнал операций", "log_id", true));
        }

        /// <summary>
        /// Shows the login and role in the header, then hides or disables whatever the role may not
        /// use. For a non-admin, the add, edit and delete buttons are hidden, the export button
        /// moves into the add button's place, and the search tab is removed.
        /// </summary>
        private void ApplyPermissions()
        {
            lblUser.Text = UserSession.CurrentUser.Login + " · " + UserSession.CurrentUser.Role;
            bool admin = UserSession.IsAdmin;
            btnAdd.Enabled = admin;
            btnEdit.Enabled = admin;
            btnDelete.Enabled = admin;

            if (!admin)
            {
                lblTitle.Text = "Личный кабинет автошколы";
                lblTableCaption.Text = "Раздел:";
                tabTables.Text = "Личный кабинет";
                btnAdd.Visible = false;
                btnEdit.Visible = false;
                btnDelete.Visible = false;
                // Moving the export button to the first free slot keeps it from sitting to the
                // right of three hidden buttons.
                btnExportTable.Location = btnAdd.Location;

                // The Contains check lets this run more than once without failing on a tab that
                // was already removed.
                if (tabControl.TabPages.Contains(tabSearch))
                    tabControl.TabPages.Remove(tabSearch);
            }

            // At this point no section is selected yet, so currentTable is null and this disables
            // all three buttons, overriding the Enabled values set just above; they are enabled
            // again only when a section is chosen.
            UpdateActionButtons();
        }

        /// <summary>
        /// Editing is allowed only when all three conditions hold: the user is an admin, a section
        /// is selected, and that section is not read-only. For example, an admin who selects an
        /// entry whose IsReadOnly is set gets all three buttons disabled.
        /// </summary>
        private void UpdateActionButtons()
        {
            bool enabled = UserSession.IsAdmin && currentTable != null && !currentTable.IsReadOnly;
            if (btnAdd != null) btnAdd.Enabled = enabled;
            if (btnEdit != null) btnEdit.Enabled = enabled;
            if (btnDelete != null) btnDelete.Enabled = enabled;
        }

        /// <summary>
        /// Puts the TableInfo objects into the combo box. The box shows each item through its
        /// ToString and gives the same object back through SelectedItem.
        /// </summary>
        private void LoadInitialData()
        {
            cmbTables.Items.Clear();
            foreach (TableInfo info in tableInfos)
            {
                cmbTables.Items.Add(info);
            }

            // Setting SelectedIndex raises SelectedIndexChanged, and that event loads the first
            // section. With an empty list nothing is selected and no query runs.
            if (cmbTables.Items.Count > 0)
                cmbTables.SelectedIndex = 0;

            // The search tab exists only for admins, so the search is loaded for them alone.
            if (UserSession.IsAdmin)
                LoadExamSearch();
        }

        /// <summary>
        /// SelectedItem is cast with 'as', so a missing selection gives null; UpdateActionButtons
        /// and LoadCurrentTable both handle that case.
        /// </summary>
        private void CmbTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            currentTable = cmbTables.SelectedItem as TableInfo;
            UpdateActionButtons();
            LoadCurrentTable();
        }

        /// <summary>
        /// Loads the current section over a new connection that is opened and disposed within this
        /// call. The SQL and its parameters are built separately, and the result replaces the
        /// grid's data source and the record count in the status label.
        /// </summary>
        private void LoadCurrentTable()
        {
            if (currentTable == null)
                return;

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(DbSettings.ConnectionString))
                {
                    // The query text comes from GetSelectSql, and the driver parameter is added to
                    // the same command by AddCurrentTableParameters, so the two must agree on the
                    // name @current_driver_id.
                    connection.Open();
                    string sql = GetSelectSql(currentTable);
                    using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                    {
                        AddCurrentTableParameters(command);
                        using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
                        {
                            currentTableData = new DataTable();
                            adapter.Fill(currentTableData);
                            dgvTables.DataSource = currentTableData;
                            // Also applied here, directly after binding, so captions and hidden
                            // columns are correct as soon as the data appears.
                            ApplyGridPresentation(dgvTables);
                            lblTableStatus.Text = currentTable.DisplayName + ": записей — " + currentTableData.Rows.Count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the grid keeps whatever it showed before, and the user sees a message
                // built by AppError from the exception plus the fallback text.
                MessageBox.Show(AppError.ToUserMessage(ex, "Не удалось загрузить таблицу."), "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void AddCurrentTableParameters(NpgsqlCommand command)
        {
            if (currentTable == null)
                return;

            if (currentTable.Name == "personal_profile" ||
                currentTable.Name == "personal_exams" ||
                currentTable.Name == "personal_license")
            {
                // An account with no linked driver is bound to -1. In that case GetSelectSql
                // returns the message-only query, so the value is not used to filter anything.
                int driverId = UserSession.CurrentUser != null && UserSession.CurrentUser.DriverId.HasValue
                    ? UserSession.CurrentUser.DriverId.Value
                    : -1;
                command.Parameters.AddWithValue("@current_driver_id", driverId);
            }
        }

        /// <summary>
        /// Maps a section name to its SELECT text. The admin queries join lookup tables so the grid
        /// can show readable names next to the raw id columns, and the id columns are later hidden
        /// by IsTechnicalColumn.
        /// </summary>
        private string GetSelectSql(TableInfo table)
        {
            if (table.Name == "personal_profile")
            {
                // Only the null result matters here; the driver id itself is sent as a bound
                // parameter rather than being pasted into the SQL.
                string driverCondition = GetCurrentDriverCondition();
                if (driverCondition == null)
                    return "select 'Учётная запись не привязана к водителю. Обратитесь к администратору.' as message";

                return "select d.driver_id,\n" +
                       "                concat_ws(' ', d.last_name, d.first_name, d.middle_name) as driver_display,\n" +
                       "                d.birth_date,\n" +
                       "                d.phone,\n" +
                       "                ds.school_name\n" +
                       "         from dorritia_vs.drivers d\n" +
                       "         join dorritia_vs.driving_schools ds on ds.school_id = d.school_id\n" +
                       "         where d.driver_id = @current_driver_id";
            }

            if (table.Name == "personal_exams")
            {
                string driverCondition = GetCurrentDriverCondition();
                if (driverCondition == null)
                    return "select 'Учётная запись не привязана к водителю. Обратитесь к администратору.' as message";

                // The window count in the inner query numbers one driver's exams in date order,
                // with exam_id breaking ties on the same date; for example, three exams become
                // attempts 1, 2 and 3. This numbering is done before the outer ORDER BY puts the
                // newest first. driver_age counts whole years at the exam date, so an exam the day
                // before the 18th birthday gives 17.
                return "select exam_id,\n" +
                       "                exam_date,\n" +
                       "                result,\n" +
                       "                route_name,\n" +
                       "                inspector_full_name,\n" +
                       "                attempt_number,\n" +
                       "                driver_age\n" +
                       "         from (\n" +
                       "             select e.exam_id,\n" +
                       "                    e.exam_date,\n" +
                       "                    e.result,\n" +
                       "                    r.route_name,\n" +
                       "                    concat_ws(' ', ti.last_name, ti.first_name, ti.middle_name) as inspector_full_name,\n" +
                       "                    count(*) over (\n" +
                       "                        partition by e.driver_id\n" +
                       "                        order by e.exam_date, e.exam_id\n" +
                       "                        rows between unbounded preceding and current row\n" +
                       "                    )::integer as attempt_number,\n" +
                       "                    extract(year from age(e.exam_date, d.birth_date))::integer as driver_age\n" +
                       "             from dorritia_vs.exams e\n" +
                       "             join dorritia_vs.drivers d on d.driver_id = e.driver_id\n" +
                       "             join dorritia_vs.exam_routes r on r.route_id = e.route_id\n" +
                       "             join dorritia_vs.traffic_inspectors ti on ti.inspector_id = e.inspector_id\n" +
                       "             where e.driver_id = @current_driver_id\n" +
                       "         ) personal_exams\n" +
                       "         order by exam_date desc, exam_id desc";
            }

            if (table.Name == "personal_license")
            {
                string driverCondition = GetCurrentDriverCondition();
                if (driverCondition == null)
                    return "select 'Учётная запись не привязана к водителю. Обратитесь к администратору.' as message";

                return "select l.license_id,\n" +
                       "                l.issue_date,\n" +
                       "                l.category,\n" +
                       "                l.license_number,\n" +
                       "                concat_ws(' ', o.last_name, o.first_name, o.middle_name) as officer_display\n" +
                       "         from dorritia_vs.licenses l\n" +
                       "         join dorritia_vs.traffic_officers o on o.officer_id = l.officer_id\n" +
                       "         where l.driver_id = @current_driver_id\n" +
                       "         order by l.issue_date desc, l.license_id desc";
            }

            if (table.Name == "driving_schools")
            {
                return "select school_id, school_name, address, phone\n" +
                       "         from dorritia_vs.driving_schools\n" +
                       "         order by school_id";
            }

            if (table.Name == "instructors")
            {
                return "select i.instructor_id, i.school_id, ds.school_name as school_display,\n" +
                       "                i.last_name, i.first_name, i.middle_name, i.phone, i.license_number\n" +
                       "         from dorritia_vs.instructors i\n" +
                       "         join dorritia_vs.driving_schools ds on ds.school_id = i.school_id\n" +
                       "         order by i.instructor_id";
            }

            if (table.Name == "drivers")
            {
                return "select d.driver_id, d.school_id, ds.school_name as school_display,\n" +
                       "                d.last_name, d.first_name, d.middle_name, d.birth_date, d.phone\n" +
                       "         from dorritia_vs.drivers d\n" +
                       "         join dorritia_vs.driving_schools ds on ds.school_id = d.school_id\n" +
                       "         order by d.driver_id";
            }

            if (table.Name == "exam_routes")
            {
                return "select route_id, route_name, start_address, end_address, difficulty\n" +
                       "         from dorritia_vs.exam_routes\n" +
                       "         order by route_id";
            }

            if (table.Name == "traffic_inspectors")
            {
                return "select inspector_id, last_name, first_name, middle_name, rank_name\n" +
                       "         from dorritia_vs.traffic_inspectors\n" +
                       "         order by inspector_id";
            }

            if (table.Name == "traffic_officers")
            {
                return "select officer_id, last_name, first_name, middle_name, position_name\n" +
                       "         from dorritia_vs.traffic_officers\n" +
                       "         order by officer_id";
            }

            if (table.Name == "exams")
            {
                return "select e.exam_id,\n" +
                       "                e.driver_id, concat_ws(' ', d.last_name, d.first_name, d.middle_name) as driver_display,\n" +
                       "                e.route_id, r.route_name as route_display,\n" +
                       "                e.inspector_id, concat_ws(' ', ti.last_name, ti.first_name, ti.middle_name) as inspector_display,\n" +
                       "                e.exam_date, e.result\n" +
                       "         from dorritia_vs.exams e\n" +
                       "         join dorritia_vs.drivers d on d.driver_id = e.driver_id\n" +
                       "         join dorritia_vs.exam_routes r on r.route_id = e.route_id\n" +
                       "         join dorritia_vs.traffic_inspectors ti on ti.inspector_id = e.inspector_id\n" +
                       "         order by e.exam_id";
            }

            if (table.Name == "licenses")
            {
                return "select l.license_id,\n" +
                       "                l.driver_id, concat_ws(' ', d.last_name, d.first_name, d.middle_name) as driver_display,\n" +
                       "                l.officer_id, concat_ws(' ', o.last_name, o.first_name, o.middle_name) as officer_display,\n" +
                       "                l.issue_date, l.category, l.license_number\n" +
                       "         from dorritia_vs.licenses l\n" +
                       "         join dorritia_vs.drivers d on d.driver_id = l.driver_id\n" +
                       "         join dorritia_vs.traffic_officers o on o.officer_id = l.officer_id\n" +
                       "         order by l.license_id";
            }

            if (table.Name == "app_users")
            {
                // Casting role to text lets it fill an ordinary string column. The left joins keep
                // users who are linked to neither an instructor nor a driver, and their display
                // columns come back null.
                return "select u.user_id, u.login, u.role::text as role, u.is_active,\n" +
                       "                u.instructor_id, concat_ws(' ', i.last_name, i.first_name, i.middle_name) as instructor_display,\n" +
                       "                u.driver_id, concat_ws(' ', d.last_name, d.first_name, d.middle_name) as driver_display\n" +
                       "         from dorritia_vs.app_users u\n" +
                       "         left join dorritia_vs.instructors i on i.instructor_id = u.instructor_id\n" +
                       "         left join dorritia_vs.drivers d on d.driver_id = u.driver_id\n" +
                       "         order by u.user_id";
            }

            if (table.Name == "audit_log")
            {
                // Only the newest 500 entries are read. An empty or null changed_by is shown as
                // 'system'.
                return "select log_id,\n" +
                       "                table_name,\n" +
                       "                operation,\n" +
                       "                record_id,\n" +
                       "                changed_at,\n" +
                       "                coalesce(nullif(changed_by, ''), 'system') as changed_by\n" +
                       "         from dorritia_vs.audit_log\n" +
                       "         order by changed_at desc, log_id desc\n" +
                       "         limit 500";
            }

            // Fallback for any name without its own query. The schema, table and key are quoted
            // identifiers; for example, exams with key exam_id becomes select * from
            // "dorritia_vs"."exams" order by "exam_id". The hand-written queries above name the
            // schema directly instead of using DbSchema.
            return "select * from " + FullName(table.Name) + " order by " + Quote(table.PrimaryKey);
        }

        /// <summary>
        /// Returns the linked driver id as text, or null when no user is logged in or the user has
        /// no driver. Callers only test the result for null.
        /// </summary>
        private string GetCurrentDriverCondition()
        {
            if (UserSession.CurrentUser == null || !UserSession.CurrentUser.DriverId.HasValue)
                return null;

            return UserSession.CurrentUser.DriverId.Value.ToString();
        }

        /// <summary>
        /// Runs for every column in the grid: it hides technical columns, swaps in readable
        /// captions, and gives date columns the dd.MM.yyyy format. changed_at does not end in
        /// "_date", so audit times keep their default format, including the time of day.
        /// </summary>
        private void ApplyGridPresentation(DataGridView grid)
        {
            if (grid == null)
                return;

            foreach (DataGridViewColumn column in grid.Columns)
            {
                string name = column.Name;
                column.Visible = !IsTechnicalColumn(name);
                column.HeaderText = GetColumnCaption(name);

                if (name.EndsWith("_date", StringComparison.OrdinalIgnoreCase) || name == "birth_date" ||
                    name == "exam_date" || name == "issue_date")
                {
                    column.DefaultCellStyle.Format = "dd.MM.yyyy";
                }
            }

            // Fill mode spreads the visible columns across the grid width, replacing the AllCells
            // mode set at design time.
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.AutoResizeColumns();
        }

        /// <summary>
        /// Both grids send this event here, so sender tells which grid to format.
        /// </summary>
        private void Grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // The grid builds its columns again when the form is shown, which drops the captions
            // and hidden columns set while loading, so they are applied after every binding.
            ApplyGridPresentation((DataGridView)sender);
        }

        /// <summary>
        /// Decides which columns are hidden. A null or empty name stays visible, password_hash is
        /// always hidden, record_id stays visible, and any other name ending in "_id" is hidden. So
        /// exam_id, for example, is hidden, but its value stays in the DataTable, where edit and
        /// delete read the primary key.
        /// </summary>
        private bool IsTechnicalColumn(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return false;

            if (columnName == "password_hash")
                return true;

            // Идентификатор записи нужен как ссылка для пользователя.
            if (columnName == "record_id")
                return false;

            // ID оставляем в техническом состоянии для CRUD и связей. На экране заменяются человеческими названиями.
            if (columnName.EndsWith("_id", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Looks up the display caption for a column name. A name missing from the map keeps its
        /// raw name as the header, for example a column added to a table later. The dictionary is
        /// built again on every call.
        /// </summary>
        private string GetColumnCaption(string columnName)
        {
            Dictionary<string, string> captions = new Dictionary<string, string>
            {
                { "school_name", "Название автошколы" },
                { "address", "Адрес" },
                { "phone", "Телефон" },
                { "school_display", "Автошкола" },
                { "last_name", "Фамилия" },
                { "first_name", "Имя" },
                { "middle_name", "Отчество" },
                { "license_number", "Номер удостоверения" },
                { "birth_date", "Дата рождения" },
                { "route_name", "Название маршрута" },
                { "route_display", "Маршрут" },
                { "start_address", "Начальный адрес" },
                { "end_address", "Конечный адрес" },
                { "difficulty", "Сложность" },
                { "rank_name", "Звание" },
                { "position_name", "Должность" },
                { "driver_display", "Водитель" },
                { "message", "Сообщение" },
                { "inspector_display", "Инспектор" },
                { "officer_display", "Сотрудник" },
                { "exam_date", "Дата экзамена" },
                { "result", "Результат" },
                { "issue_date", "Дата выдачи" },
                { "category", "Категория" },
                { "login", "Логин" },
                { "role", "Роль" },
                { "is_active", "Активен" },
                { "instructor_display", "Инструктор" },
                { "driver_full_name", "Водитель" },
                { "inspector_full_name", "Инспектор" },
                { "attempt_number", "Попытка №" },
                { "driver_age", "Возраст водителя" },
                { "table_name", "Таблица" },
                { "operation", "Операция" },
                { "record_id", "ID записи" },
                { "changed_at", "Дата и время" },
                { "changed_by", "Пользователь" }
            };

            return captions.ContainsKey(columnName) ? captions[columnName] : columnName;
        }

        /// <summary>
        /// Re-runs the query for the selected section and leaves the search tab unchanged.
        /// </summary>
        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            LoadCurrentTable();
        }

        /// <summary>
        /// The role and read-only checks repeat the button state so that the action is also refused
        /// if the handler runs while the button is enabled.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            if (!UserSession.IsAdmin)
            {
                ShowReadonlyMessage();
                return;
            }

            if (currentTable == null) return;
            if (currentTable.IsReadOnly)
            {
                MessageBox.Show("Этот раздел предназначен только для просмотра.", "Информация",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Passing null instead of a row opens the form for a new record. Only an OK result
            // reloads the grids, so a cancelled dialog leaves the current view as it is.
            using (RecordEditForm form = new RecordEditForm(DbSettings.ConnectionString, currentTable, null))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    LoadCurrentTable();
                    // The search grid is reloaded too, so that its rows reflect the change.
                    LoadExamSearch();
                }
            }
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (!UserSession.IsAdmin)
            {
                ShowReadonlyMessage();
                return;
            }

            // The read-only check comes before the selection check, so a read-only section shows
            // the view-only message even when no row is selected.
            if (currentTable != null && currentTable.IsReadOnly)
            {
                MessageBox.Show("Этот раздел предназначен только для просмотра.", "Информация",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (currentTable == null || dgvTables.SelectedRows.Count == 0)
            {
                MessageBox.Show("Выберите запись для изменения.", "Информация",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The whole DataRow is passed to the edit form, including the hidden id columns. A row
            // with no DataRowView behind it ends the action quietly.
            DataRowView rowView = dgvTables.SelectedRows[0].DataBoundItem as DataRowView;
            if (rowView == null) return;

            using (RecordEditForm form = new RecordEditForm(DbSettings.ConnectionString, currentTable, rowView.Row))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    LoadCurrentTable();
                    LoadExamSearch();
                }
            }
        }

        /// <summary>
        /// Deletes the selected row after these checks: the role, the read-only flag, a selected
        /// row, and the current login in app_users. It asks for confirmation, runs a parameterized
        /// DELETE by primary key, and then reloads both grids.
        /// </summary>
        private void BtnDelete_Click(object sender, EventArgs e)
        {
            if (!UserSession.IsAdmin)
            {
                ShowReadonlyMessage();
                return;
            }

            if (currentTable != null && currentTable.IsReadOnly)
            {
                MessageBox.Show("Этот раздел предназначен только для просмотра.", "Информация",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (currentTable == null || dgvTables.SelectedRows.Count == 0)
            {
                MessageBox.Show("Выберите запись для удаления.", "Информация",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DataRowView rowView = dgvTables.SelectedRows[0].DataBoundItem as DataRowView;
            if (rowView == null) return;

            // The key value is read from the DataTable, not from the grid cells, because the key
            // column is hidden on screen.
            object value = rowView.Row[currentTable.PrimaryKey];

            // Stops an admin from deleting the account they are logged in with. Convert.ToInt32
            // expects user_id to be numeric.
            if (currentTable.Name == "app_users" && Convert.ToInt32(value) == UserSession.CurrentUser.UserId)
            {
                MessageBox.Show("Нельзя удалить текущую учётную запись, под которой выполнен вход.", "Удаление запрещено",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            DialogResult confirm = MessageBox.Show("Удалить выбранную запись?", "Подтверждение",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes)
                return;

            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(DbSettings.ConnectionString))
                {
                    connection.Open();
                    // DbAppContext.Apply runs on the same connection before the DELETE, and
                    // MarkLatestAuditLogin follows the DELETE on that same connection, so both
                    // calls must stay on this connection and in this order.
                    DbAppContext.Apply(connection);

                    // The identifiers come from TableInfo and are quoted; only the key value is
                    // sent as a parameter.
                    string sql = "delete from " + FullName(currentTable.Name) + " where " +
                                 Quote(currentTable.PrimaryKey) + " = @id";

                    using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@id", value);
                        command.ExecuteNonQuery();
                        DbAppContext.MarkLatestAuditLogin(connection, currentTable.Name, value);
                    }
                }

                // Both grids are reloaded only after a successful delete; on failure the old rows
                // stay on screen and an error message is shown.
                LoadCurrentTable();
                LoadExamSearch();
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppError.ToUserMessage(ex, "Не удалось удалить запись."), "Ошибка удаления",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowReadonlyMessage()
        {
            MessageBox.Show("Обычный пользователь работает только с личным кабинетом. Изменение данных доступно только роли admin.",
                "Недостаточно прав", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void BtnExportTable_Click(object sender, EventArgs e)
        {
            // Uses the section name as the file prefix, or "table" when no section is selected.
            ExportTable(dgvTables, currentTable == null ? "table" : currentTable.Name);
        }

        private void BtnSearch_Click(object sender, EventArgs e)
        {
            LoadExamSearch();
        }

        /// <summary>
        /// Puts every filter back to the state in which it is ignored: empty text, the first result
        /// item, and unchecked dates. It then runs the search again, which returns all exams.
        /// </summary>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            txtDriverFilter.Clear();
            txtSchoolFilter.Clear();
            cmbResultFilter.SelectedIndex = 0;
            dtFrom.Checked = false;
            dtTo.Checked = false;
            LoadExamSearch();
        }

        private void BtnExportSearch_Click(object sender, EventArgs e)
        {
            ExportTable(dgvSearch, "exam_search");
        }

        /// <summary>
        /// Runs the exam search with one parameterized query over v_exam_search. A filter that is
        /// an empty string or a null date is switched off by its own OR branch, so with no filters
        /// every exam is returned, newest first.
        /// </summary>
        private void LoadExamSearch()
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(DbSettings.ConnectionString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(@"
                        select exam_id, exam_date, result, driver_full_name, school_name, route_name, inspector_full_name, attempt_number, driver_age
                        from dorritia_vs.v_exam_search
                        where (cast(@driver as text) = '' or driver_full_name ilike '%' || cast(@driver as text) || '%')
                          and (cast(@school as text) = '' or school_name ilike '%' || cast(@school as text) || '%')
                          and (cast(@result as text) = '' or result = cast(@result as text))
                          and (cast(@date_from as date) is null or exam_date >= cast(@date_from as date))
                          and (cast(@date_to as date) is null or exam_date <= cast(@date_to as date))
                        order by exam_date desc, exam_id desc;", connection))
                    {
                        // The driver and school filters are trimmed and matched with ilike
                        // anywhere in the name, ignoring case; for example, "ив" matches any
                        // driver name that contains those letters.
                        command.Parameters.AddWithValue("@driver", txtDriverFilter == null ? "" : txtDriverFilter.Text.Trim());
                        command.Parameters.AddWithValue("@school", txtSchoolFilter == null ? "" : txtSchoolFilter.Text.Trim());
                        // Index 0 is the "all" entry and becomes an empty string, so it adds no
                        // filter. Other entries are compared as exact text against result.
                        string result = cmbResultFilter == null || cmbResultFilter.SelectedIndex <= 0
                            ? ""
                            : cmbResultFilter.SelectedItem.ToString();
                        command.Parameters.AddWithValue("@result", result);
                        // These parameters are typed as Date so that a null value still has a
                        // known type. Both bounds are inclusive, and only the date part of the
                        // picker value is used.
                        command.Parameters.Add("@date_from", NpgsqlTypes.NpgsqlDbType.Date).Value =
                            dtFrom != null && dtFrom.Checked ? (object)dtFrom.Value.Date : DBNull.Value;
                        command.Parameters.Add("@date_to", NpgsqlTypes.NpgsqlDbType.Date).Value =
                            dtTo != null && dtTo.Checked ? (object)dtTo.Value.Date : DBNull.Value;

                        using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
                        {
                            currentSearchData = new DataTable();
                            adapter.Fill(currentSearchData);
                            if (dgvSearch != null)
                            {
                                dgvSearch.DataSource = currentSearchData;
                                ApplyGridPresentation(dgvSearch);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error message is shown only while the search grid exists.
                if (dgvSearch != null)
                    MessageBox.Show(AppError.ToUserMessage(ex, "Не удалось выполнить поиск по экзаменам."), "Ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refuses to export when the grid has no data source or no rows. Otherwise it suggests a
        /// file name made of the prefix, the current date and time down to the minute, and .csv;
        /// for example, the search tab gives exam_search_ followed by that stamp.
        /// </summary>
        private void ExportTable(DataGridView grid, string filePrefix)
        {
            if (grid == null || grid.DataSource == null || grid.Rows.Count == 0)
            {
                MessageBox.Show("Нет данных для экспорта.", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "CSV файл (*.csv)|*.csv";
                dialog.FileName = filePrefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".csv";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                try
                {
                    WriteCsv(grid, dialog.FileName);
                    MessageBox.Show("CSV-файл сохранён:\n" + dialog.FileName, "Экспорт выполнен",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // Write errors, such as a file that is locked or a folder the user cannot
                    // write to, are shown with the exception text instead of being thrown.
                    MessageBox.Show("Не удалось сохранить CSV.\n\n" + ex.Message, "Ошибка",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes only the visible columns, using their on-screen captions as the header row and a
        /// semicolon between fields. The UTF8Encoding(true) writer adds a byte order mark at the
        /// start of the file. Cells are written from their raw values, not the grid's formatted
        /// text, so dates do not get the dd.MM.yyyy display format.
        /// </summary>
        private void WriteCsv(DataGridView grid, string path)
        {
            List<DataGridViewColumn> visibleColumns = new List<DataGridViewColumn>();
            foreach (DataGridViewColumn column in grid.Columns)
            {
                if (column.Visible)
                    visibleColumns.Add(column);
            }

            using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                for (int i = 0; i < visibleColumns.Count; i++)
                {
                    if (i > 0) writer.Write(';');
                    writer.Write(EscapeCsv(visibleColumns[i].HeaderText));
                }
                writer.WriteLine();

                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Skips the placeholder row that the grid can show for adding new rows.
                    if (row.IsNewRow) continue;
                    for (int i = 0; i < visibleColumns.Count; i++)
                    {
                        if (i > 0) writer.Write(';');
                        object value = row.Cells[visibleColumns[i].Name].Value;
                        // Null and database null values are both written as empty fields.
                        writer.Write(EscapeCsv(value == null || value == DBNull.Value ? "" : value.ToString()));
                    }
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// A value is quoted only when it contains a semicolon, a double quote or a line break, and
        /// any double quotes inside it are doubled. For example, a;b becomes "a;b", and say "hi"
        /// becomes "say ""hi""".
        /// </summary>
        private string EscapeCsv(string value)
        {
            if (value == null) return "";
            bool mustQuote = value.Contains(";") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r");
            value = value.Replace("\"", "\"\"");
            return mustQuote ? "\"" + value + "\"" : value;
        }

        /// <summary>
        /// The session is cleared before the form closes.
        /// </summary>
        private void BtnLogout_Click(object sender, EventArgs e)
        {
            UserSession.Logout();
            Close();
        }

        /// <summary>
        /// Builds a schema-qualified name from DbSchema; for example, "drivers" gives
        /// "dorritia_vs"."drivers".
        /// </summary>
        public static string FullName(string identifier)
        {
            return Quote(DbSchema) + "." + Quote(identifier);
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any double quote inside it; for example, a"b
        /// becomes "a""b".
        /// </summary>
        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
