/*
 * Base class for UI tests that drive the real forms against a PostgreSQL test database. Its
 * constructor reseeds the tables and signs out, and Dispose disposes every open form and signs out
 * again; test parallelization is off because the database and UserSession are shared. Modal
 * windows are answered by OnModal's polling timer, which must be armed before the call that blocks
 * in a modal loop; Answer, SignIn and SaveThroughDialog build on it. Private fields and methods of
 * forms are reached by reflection through Get and Call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleDBViewer.Tests
{
    /// <summary>
    /// Each test starts from the same rows in the test database and with nobody signed in.
    /// </summary>
    public abstract class DbTest : IDisposable
    {
        /// <summary>
        /// Restart identity sets every serial id back to 1, which the hard-coded ids in the inserts
        /// rely on. The accounts cover four cases: admin, an active driver account, an inactive
        /// driver account, and an active account with no driver.
        /// </summary>
        private const string Seed = @"
            truncate dorritia_vs.audit_log, dorritia_vs.app_users, dorritia_vs.licenses, dorritia_vs.exams,
                     dorritia_vs.drivers, dorritia_vs.instructors, dorritia_vs.driving_schools, dorritia_vs.exam_routes,
                     dorritia_vs.traffic_inspectors, dorritia_vs.traffic_officers restart identity cascade;
            insert into dorritia_vs.driving_schools (school_name, address, phone)
                values ('Автошкола Старт', 'ул. Ленина, 1', '+7 900 111-22-33'), ('Форсаж', null, null);
            insert into dorritia_vs.drivers (school_id, last_name, first_name, middle_name, birth_date, phone)
                values (1, 'Иванов', 'Иван', 'Иванович', '2000-05-10', null), (2, 'Петрова', 'Анна', null, '1998-01-20', null);
            insert into dorritia_vs.exam_routes (route_name, start_address, end_address, difficulty)
                values ('Городской', 'ул. Ленина, 1', 'ул. Мира, 5', 'средний');
            insert into dorritia_vs.traffic_inspectors (last_name, first_name, rank_name) values ('Сидоров', 'Пётр', 'капитан');
            insert into dorritia_vs.traffic_officers (last_name, first_name, position_name) values ('Козлов', 'Олег', 'старший инспектор');
            insert into dorritia_vs.exams (driver_id, route_id, inspector_id, exam_date, result)
                values (1, 1, 1, '2024-03-01', 'не сдан'), (1, 1, 1, '2024-04-01', 'сдан'), (2, 1, 1, '2024-05-01', 'сдан');
            insert into dorritia_vs.licenses (driver_id, officer_id, issue_date, category, license_number)
                values (1, 1, '2024-04-10', 'B', '77-123456');
            insert into dorritia_vs.app_users (login, password_hash, role, is_active, driver_id) values
                ('admin', dorritia_vs.fn_hash_password('admin'), 'admin', true, null),
                ('ivanov', dorritia_vs.fn_hash_password('1234'), 'user', true, 1),
                ('blocked', dorritia_vs.fn_hash_password('1234'), 'user', false, 2),
                ('nobody', dorritia_vs.fn_hash_password('1234'), 'user', true, null);";

        protected DbTest()
        {
            UserSession.Logout();
            Exec(Seed);
        }

        public void Dispose()
        {
            // The open forms are copied to a list first, because disposing a form changes
            // Application.OpenForms while it is being walked.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            UserSession.Logout();
        }

        protected static void Exec(string sql)
        {
            // ExecuteScalar runs the whole multi-statement text and ignores the value it returns.
            Scalar(sql);
        }

        protected static object Scalar(string sql)
        {
            // Each call opens a new connection and disposes it on return.
            using (NpgsqlConnection connection = new NpgsqlConnection(DbSettings.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>Signs in through the sign-in window, shown as the program shows it.</summary>
        protected static DialogResult SignIn(string login, string password, List<string> messages = null)
        {
            // The timer is armed before ShowDialog, which blocks in a modal message loop. The Tick
            // handler runs inside that loop and fills in the window.
            using (LoginForm form = new LoginForm())
            using (OnModal(dialog =>
            {
                Get<TextBox>(form, "txtLogin").Text = login;
                Get<TextBox>(form, "txtPassword").Text = password;
                // A message box shows only when sign-in is refused. When none comes, disposing the
                // timer withdraws the answer.
                using (Answer(messages ?? new List<string>()))
                    Click(form, "btnLogin");
                // A window still open after the login click means sign-in failed, so it is
                // cancelled and ShowDialog returns Cancel.
                if (form.Visible)
                    Click(form, "btnCancel");
            }))
            {
                return form.ShowDialog();
            }
        }

        protected static MainForm OpenMainForm(string login, string password)
        {
            // The sign-in result is ignored, so a refused sign-in shows up later as the MainForm
            // access warning.
            SignIn(login, password);
            MainForm form = new MainForm();
            form.Show();
            // DoEvents processes the window messages that showing the form queued before the test
            // reads the form's controls.
            Application.DoEvents();
            return form;
        }

        protected static void SelectSection(MainForm form, string displayName)
        {
            ComboBox combo = Get<ComboBox>(form, "cmbTables");
            // Single throws when no section, or more than one, has that display name.
            combo.SelectedItem = combo.Items.Cast<TableInfo>().Single(t => t.DisplayName == displayName);
            Application.DoEvents();
        }

        protected static DataGridView Grid(Form form, string name = "dgvTables")
        {
            return Get<DataGridView>(form, name);
        }

        /// <summary>Selects the first grid row whose data column holds the value, as a click would.</summary>
        protected static void SelectRow(MainForm form, string column, object value)
        {
            DataGridView grid = Grid(form);
            // object.Equals compares the boxed values with their types, so an int 1 does not match
            // a bigint column holding 1 as a long.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>()
                .First(r => Equals(((DataRowView)r.DataBoundItem).Row[column], value));
            // The current cell is set to the first visible cell, because the grid refuses a hidden
            // cell as its current cell.
            grid.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            row.Selected = true;
        }

        protected static List<string> Column(DataGridView grid, string column)
        {
            // Rows come in grid order, and Convert.ToString turns DBNull into an empty string.
            return grid.Rows.Cast<DataGridViewRow>()
                .Select(r => Convert.ToString(((DataRowView)r.DataBoundItem).Row[column])).ToList();
        }

        /// <summary>
        /// Answers the next modal window (a message box or a dialog) once it is open. Disposing the
        /// timer returned withdraws the answer when no window came.
        /// </summary>
        protected static Timer OnModal(Action<Form> answer)
        {
            // Windows already visible are remembered so that they never count as the new modal
            // window.
            List<Form> before = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            // A Windows Forms timer ticks on the UI thread, and only while a message loop runs,
            // for example inside ShowDialog or a message box.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // A window already answered, but not yet closed, is left to close.
                Form modal = Application.OpenForms.Cast<Form>()
                    .LastOrDefault(f => !before.Contains(f) && f.Visible && f.Modal && f.DialogResult == DialogResult.None);
                // The handler finds no new modal window yet, so it waits for the next tick, every
                // 50 ms.
                if (modal == null)
                    return;
                // The timer is stopped and disposed before the answer runs, so it fires at most
                // once, even when the answer opens nested modal windows with OnModal of its own.
                timer.Stop();
                timer.Dispose();
                answer(modal);
            };
            timer.Start();
            return timer;
        }

        /// <summary>Answers the next message box and records it as "caption: text".</summary>
        protected static Timer Answer(List<string> messages, DialogResult result = DialogResult.OK)
        {
            return OnModal(box =>
            {
                // The private text field is read by reflection when the box's type has one.
                // Otherwise the text part is recorded as empty.
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                messages.Add(box.Text + ": " + (text == null ? "" : (string)text.GetValue(box)));
                // Setting DialogResult on a modal window closes it and returns that result to the
                // code that opened it.
                box.DialogResult = result;
            });
        }

        /// <summary>Opens RecordEditForm through the given button, lets fill set its fields, then saves.</summary>
        protected static void SaveThroughDialog(MainForm form, string button, Action<RecordEditForm> fill, List<string> messages)
        {
            using (OnModal(dialog =>
            {
                RecordEditForm editor = (RecordEditForm)dialog;
                fill(editor);
                // A message box is expected only when saving is refused or reports a result. When
                // none comes, the answer is withdrawn.
                using (Answer(messages))
                    Click(editor, "btnSave");
                // The editor still being open means the save was refused, so it is cancelled so
                // that the main form's click can return.
                if (editor.Visible)
                    Click(editor, "btnCancel");
            }))
            {
                // The click opens the editor modally, and the timer armed above fills it in and
                // closes it while the click is blocked.
                Click(form, button);
            }
        }

        /// <summary>The editor control that RecordEditForm bound to the column.</summary>
        protected static T Editor<T>(RecordEditForm form, string column) where T : Control
        {
            // The editor's private bindings list pairs each column with its control. A control of
            // a different type throws on the cast.
            foreach (FieldBinding binding in Get<List<FieldBinding>>(form, "bindings"))
                if (binding.Column.Name == column)
                    return (T)binding.Control;
            throw new ArgumentException("No editor for " + column);
        }

        protected static void Choose(RecordEditForm form, string column, string title)
        {
            ComboBox combo = Editor<ComboBox>(form, column);
            // Items are matched by their ToString text, and Single throws on no match or on a
            // duplicate title.
            combo.SelectedItem = combo.Items.Cast<object>().Single(i => i.ToString() == title);
        }

        protected static T Get<T>(object owner, string field)
        {
            // Only private instance fields declared on the object's own runtime type are found
            // this way.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        protected static object Call(object owner, string method, params object[] args)
        {
            try
            {
                return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
            }
            catch (TargetInvocationException ex)
            {
                // The reflection wrapper is unwrapped so that the test sees the method's own
                // exception type.
                throw ex.InnerException;
            }
        }
    }
}
