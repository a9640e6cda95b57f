using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleDBViewer.Tests
{
    /// <summary>
    /// Runs against the seeded database through DbTest. The counts below assume the seed's two
    /// drivers and schools 1 and 2.
    /// </summary>
    public class AdminSectionTests : DbTest
    {
        [Fact]
        public void AdminBrowsesTheTenSectionsWithCaptionsHiddenKeysAndDates()
        {
            MainForm form = OpenMainForm("admin", "admin");

            // The header shows the login, then the role. Both are "admin" here.
            Assert.Equal("admin · admin", Get<Label>(form, "lblUser").Text);
            Assert.Equal(new[]
            {
                "Автошколы", "Инструкторы", "Водители", "Маршруты экзамена", "Инспекторы",
                "Сотрудники, выдающие права", "Экзамены", "Водительские удостоверения",
                "Пользователи приложения", "Журнал операций"
            }, Get<ComboBox>(form, "cmbTables").Items.Cast<TableInfo>().Select(t => t.DisplayName));

            SelectSection(form, "Водители");
            DataGridView grid = Grid(form);
            Assert.Equal("Водители: записей — 2", Get<Label>(form, "lblTableStatus").Text);
            // Key and foreign-key ids are hidden, and the school is shown through school_display
            // instead.
            Assert.False(grid.Columns["driver_id"].Visible);
            Assert.False(grid.Columns["school_id"].Visible);
            Assert.Equal("Фамилия", grid.Columns["last_name"].HeaderText);
            Assert.Equal("Автошкола", grid.Columns["school_display"].HeaderText);
            Assert.Equal("dd.MM.yyyy", grid.Columns["birth_date"].DefaultCellStyle.Format);

            // Inserted behind the form's back, so the count changes only after Refresh.
            Exec("insert into dorritia_vs.drivers (school_id, last_name, first_name, birth_date) values (1, 'Орлов', 'Кирилл', '1995-02-02')");
            Click(form, "btnRefresh");
            Assert.Equal("Водители: записей — 3", Get<Label>(form, "lblTableStatus").Text);
        }

        [Fact]
        public void AdminDeletesTheSelectedRecordAfterConfirm()
        {
            Exec("insert into dorritia_vs.drivers (school_id, last_name, first_name, birth_date) values (2, 'Орлов', 'Кирилл', '1995-02-02')");
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Водители");
            // The inserted driver takes key 3, after the two seeded ones.
            SelectRow(form, "driver_id", 3);
            List<string> messages = new List<string>();

            using (Answer(messages, DialogResult.Yes))
                Click(form, "btnDelete");

            Assert.Equal("Подтверждение: Удалить выбранную запись?", messages.Single());
            Assert.Equal(0L, Scalar("select count(*) from dorritia_vs.drivers where driver_id = 3"));
            Assert.Equal("Водители: записей — 2", Get<Label>(form, "lblTableStatus").Text);
        }

        [Fact]
        public void ReferencedRecordAndOwnAccountAreNotDeleted()
        {
            MainForm form = OpenMainForm("admin", "admin");
            List<string> messages = new List<string>();
            SelectSection(form, "Водители");
            SelectRow(form, "driver_id", 1);

            // Two answers are queued: Yes for the confirmation, then OK for the error box that
            // follows.
            using (Answer(messages, DialogResult.Yes))
            using (Answer(messages))
                Click(form, "btnDelete");

            SelectSection(form, "Пользователи приложения");
            SelectRow(form, "login", "admin");
            using (Answer(messages))
                Click(form, "btnDelete");

            // Driver 1 is still referenced, so the server refuses the delete. The text is
            // PostgreSQL's foreign-key message with its detail line.
            Assert.StartsWith("Ошибка удаления: Не удалось удалить запись.\n\nupdate or delete on table \"drivers\"", messages[1]);
            Assert.Contains("is still referenced from table", messages[1]);
            // The own account is refused without a confirmation, so this is the very next message.
            Assert.Equal("Удаление запрещено: Нельзя удалить текущую учётную запись, под которой выполнен вход.", messages[2]);
            Assert.Equal(1L, Scalar("select count(*) from dorritia_vs.drivers where driver_id = 1"));
            Assert.Equal(1L, Scalar("select count(*) from dorritia_vs.app_users where login = 'admin'"));
        }

        [Fact]
        public void JournalShowsWhoChangedWhatAndIsReadOnly()
        {
            Exec("insert into dorritia_vs.drivers (school_id, last_name, first_name, birth_date) values (2, 'Орлов', 'Кирилл', '1995-02-02')");
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Водители");
            SelectRow(form, "driver_id", 3);
            using (Answer(new List<string>(), DialogResult.Yes))
                Click(form, "btnDelete");

            SelectSection(form, "Журнал операций");
            DataGridView grid = Grid(form);
            // The newest entry is listed first and carries the login written by
            // MarkLatestAuditLogin.
            Assert.Equal("drivers DELETE 3 admin", string.Join(" ", Column(grid, "table_name")[0], Column(grid, "operation")[0],
                Column(grid, "record_id")[0], Column(grid, "changed_by")[0]));
            // Rows written without a signed-in login show "system".
            Assert.Equal("system", Column(grid, "changed_by").Last());
            Assert.False(grid.Columns["log_id"].Visible);
            Assert.True(grid.Columns["record_id"].Visible);
            Assert.False(Get<Button>(form, "btnAdd").Enabled);
            Assert.False(Get<Button>(form, "btnEdit").Enabled);
            Assert.False(Get<Button>(form, "btnDelete").Enabled);

            List<string> messages = new List<string>();
            using (Answer(messages))
                Call(form, "BtnDelete_Click", form, EventArgs.Empty);
            Assert.Equal("Информация: Этот раздел предназначен только для просмотра.", messages.Single());
            // The count includes the insert and the delete above. The refused delete adds nothing.
            Assert.Equal(17L, Scalar("select count(*) from dorritia_vs.audit_log"));
        }
    }
}
