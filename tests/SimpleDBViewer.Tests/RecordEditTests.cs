using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleDBViewer.Tests
{
    public class RecordEditTests : DbTest
    {
        [Fact]
        public void AdminAddsADriverWithAKeyPastTheLargestOne()
        {
            // Driver 50 has an explicit key, so the added driver must take 51, past the largest
            // key, rather than the next sequence value.
            Exec("insert into dorritia_vs.drivers (driver_id, school_id, last_name, first_name, birth_date) values (50, 1, 'Орлов', 'Кирилл', '1995-02-02')");
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Водители");
            List<string> messages = new List<string>();

            SaveThroughDialog(form, "btnAdd", editor =>
            {
                // Look-up entries are school names in this order, with no placeholder entry for
                // this column.
                Assert.Equal(new[] { "Автошкола Старт", "Форсаж" }, Editor<ComboBox>(editor, "school_id").Items.Cast<object>().Select(i => i.ToString()));
                // A NOT NULL date gets no check box, so it cannot be left empty.
                Assert.False(Editor<DateTimePicker>(editor, "birth_date").ShowCheckBox);
                // MaxLength follows the column's declared length.
                Assert.Equal(80, Editor<TextBox>(editor, "last_name").MaxLength);
                Choose(editor, "school_id", "Форсаж");
                Editor<TextBox>(editor, "last_name").Text = "Смирнов";
                Editor<TextBox>(editor, "first_name").Text = "Олег";
                Editor<DateTimePicker>(editor, "birth_date").Value = new DateTime(2001, 5, 5);
                Editor<TextBox>(editor, "phone").Text = "+7 (900) 123-45-67";
            }, messages);

            Assert.Empty(messages);
            // The unset middle_name is NULL and is coalesced to "", hence the double space after
            // "Олег".
            Assert.Equal("51 2 Смирнов Олег  2001-05-05 +7 (900) 123-45-67", Scalar(
                "select concat_ws(' ', driver_id, school_id, last_name, first_name, coalesce(middle_name, ''), birth_date, phone) from dorritia_vs.drivers where driver_id = 51"));
            Assert.Equal("INSERT 51 admin", Scalar(
                "select concat_ws(' ', operation, record_id, changed_by) from dorritia_vs.audit_log order by log_id desc limit 1"));
            // Four drivers: the two seeded ones, driver 50 and the new one.
            Assert.Equal("Водители: записей — 4", Get<Label>(form, "lblTableStatus").Text);
        }

        [Fact]
        public void AdminEditsTheSelectedRecordByItsKey()
        {
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Экзамены");
            SelectRow(form, "exam_id", 1);
            List<string> messages = new List<string>();

            SaveThroughDialog(form, "btnEdit", editor =>
            {
                Assert.Equal("Изменить: Экзамены", editor.Text);
                // Edit fills each editor from the selected row, and a look-up shows the driver's
                // full name.
                Assert.Equal("Иванов Иван Иванович", Editor<ComboBox>(editor, "driver_id").SelectedItem.ToString());
                Assert.Equal(new DateTime(2024, 3, 1), Editor<DateTimePicker>(editor, "exam_date").Value.Date);
                Assert.Equal(new[] { "сдан", "не сдан" }, Editor<ComboBox>(editor, "result").Items.Cast<string>());
                Assert.Equal("не сдан", Editor<ComboBox>(editor, "result").SelectedItem);
                Choose(editor, "result", "сдан");
            }, messages);

            Assert.Empty(messages);
            // Only exam 1 changed. The other two were already "сдан".
            Assert.Equal("сдан,сдан,сдан", Scalar("select string_agg(result, ',' order by exam_id) from dorritia_vs.exams"));
            Assert.Equal("UPDATE 1 admin", Scalar(
                "select concat_ws(' ', operation, record_id, changed_by) from dorritia_vs.audit_log order by log_id desc limit 1"));
        }

        [Fact]
        public void NewAccountNeedsALongEnoughPasswordAndAUserNeedsADriver()
        {
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Пользователи приложения");
            List<string> messages = new List<string>();

            // One dialog, three saves. A failed save keeps the dialog open, so each attempt fixes
            // one field.
            using (OnModal(dialog =>
            {
                RecordEditForm editor = (RecordEditForm)dialog;
                Editor<TextBox>(editor, "login").Text = "petrova";
                Editor<TextBox>(editor, "password_hash").Text = "abc";
                Choose(editor, "role", "user");
                Editor<CheckBox>(editor, "is_active").Checked = true;
                // Rejected: 3 characters is below the minimum of 4.
                Save(editor, messages);
                Editor<TextBox>(editor, "password_hash").Text = "secret";
                // Rejected: a "user" account needs a driver.
                Save(editor, messages);
                Choose(editor, "driver_id", "Петрова Анна");
                Save(editor, messages);
            }))
            {
                Click(form, "btnAdd");
            }

            // Only two messages are shown, because the third save succeeds without a message box.
            Assert.Equal(new[]
            {
                "Ошибка сохранения: Не удалось сохранить запись.\n\nПароль должен содержать минимум 4 символа.",
                "Ошибка сохранения: Не удалось сохранить запись.\n\nДля обычного пользователя нужно выбрать водителя. Так пользователь будет видеть только свои данные."
            }, messages);
            // The stored value is the server-side hash of "secret", not the typed text.
            Assert.Equal(true, Scalar(
                "select password_hash = dorritia_vs.fn_hash_password('secret') and role = 'user' and is_active and driver_id = 2 from dorritia_vs.app_users where login = 'petrova'"));
            Assert.Equal("admin", Scalar("select changed_by from dorritia_vs.audit_log order by log_id desc limit 1"));
        }

        [Fact]
        public void EditWithBlankPasswordKeepsItAndAnAdminLosesTheDriver()
        {
            MainForm form = OpenMainForm("admin", "admin");
            SelectSection(form, "Пользователи приложения");
            SelectRow(form, "login", "ivanov");
            List<string> messages = new List<string>();

            SaveThroughDialog(form, "btnEdit", editor =>
            {
                // The password editor starts blank on edit. Leaving it blank keeps the stored
                // hash, which is checked below against '1234'.
                Assert.Equal("", Editor<TextBox>(editor, "password_hash").Text);
                Assert.Equal("Иванов Иван Иванович", Editor<ComboBox>(editor, "driver_id").SelectedItem.ToString());
                // Switching the role to admin drops the driver link on save.
                Choose(editor, "role", "admin");
            }, messages);

            Assert.Empty(messages);
            Assert.Equal(true, Scalar(
                "select password_hash = dorritia_vs.fn_hash_password('1234') and role = 'admin' and driver_id is null from dorritia_vs.app_users where login = 'ivanov'"));
        }

        [Fact]
        public void InputChecksRejectMalformedFieldsWithTheirMessages()
        {
            // Built without being shown. The null third argument opens the form for a new record.
            RecordEditForm drivers = new RecordEditForm(DbSettings.ConnectionString, new TableInfo("drivers", "Водители", "driver_id"), null);
            Editor<TextBox>(drivers, "last_name").Text = "Смирнов-Петров";
            Editor<TextBox>(drivers, "first_name").Text = "Олег";
            DateTimePicker birthDate = Editor<DateTimePicker>(drivers, "birth_date");
            // Exactly 16 years old today passes. One day younger, below, is refused.
            birthDate.Value = DateTime.Today.AddYears(-16);
            Assert.Null(Rejection(drivers));

            birthDate.Value = DateTime.Today.AddYears(-16).AddDays(1);
            Assert.Equal("Водителю должно быть не меньше 16 лет.", Rejection(drivers));
            birthDate.Value = DateTime.Today.AddYears(-30);

            // "12345" uses only allowed characters yet is refused, so the check covers the whole
            // format, not just the characters.
            Editor<TextBox>(drivers, "phone").Text = "12345";
            Assert.Equal("Телефон можно вводить только цифрами, пробелами, скобками, дефисом и знаком +.", Rejection(drivers));
            // Clearing the phone lets the name check be the first failure reported.
            Editor<TextBox>(drivers, "phone").Text = "";

            Editor<TextBox>(drivers, "first_name").Text = "Ол3г";
            Assert.Equal("Имя может содержать только буквы, пробелы и дефис.", Rejection(drivers));
            // A lone space counts as a missing value, not as a malformed name.
            Editor<TextBox>(drivers, "first_name").Text = " ";
            Assert.Equal("Заполните обязательное поле: Имя.", Rejection(drivers));

            // A database whose birth date is optional: the unchecked picker is no date to check.
            Exec("alter table dorritia_vs.drivers alter column birth_date drop not null");
            // The constraint is restored in finally so that a failure here cannot leak into other
            // tests on the same database.
            try
            {
                RecordEditForm withoutBirthDate = new RecordEditForm(DbSettings.ConnectionString, new TableInfo("drivers", "Водители", "driver_id"), null);
                Editor<TextBox>(withoutBirthDate, "last_name").Text = "Орлов";
                Editor<TextBox>(withoutBirthDate, "first_name").Text = "Кирилл";
                Assert.False(Editor<DateTimePicker>(withoutBirthDate, "birth_date").Checked);
                Assert.Null(Rejection(withoutBirthDate));
            }
            finally
            {
                Exec("alter table dorritia_vs.drivers alter column birth_date set not null");
            }

            RecordEditForm instructors = new RecordEditForm(DbSettings.ConnectionString, new TableInfo("instructors", "Инструкторы", "instructor_id"), null);
            Editor<TextBox>(instructors, "last_name").Text = "Орлов";
            Editor<TextBox>(instructors, "first_name").Text = "Кирилл";
            // The space in "77 12" is not an allowed character.
            Editor<TextBox>(instructors, "license_number").Text = "77 12";
            Assert.Equal("Номер удостоверения может содержать буквы, цифры, дефис и символ /.", Rejection(instructors));

            RecordEditForm accounts = new RecordEditForm(DbSettings.ConnectionString, new TableInfo("app_users", "Пользователи приложения", "user_id"), null);
            // Cyrillic letters fail the Latin-only login rule.
            Editor<TextBox>(accounts, "login").Text = "иван";
            Editor<TextBox>(accounts, "password_hash").Text = "secret";
            Assert.Equal("Логин должен содержать 3–80 символов: латинские буквы, цифры, точка, дефис или подчёркивание.", Rejection(accounts));
            Editor<TextBox>(accounts, "login").Text = "ivan";
            // A new account must have a password. Only an edit may leave it blank.
            Editor<TextBox>(accounts, "password_hash").Text = "";
            Assert.Equal("Введите пароль для нового пользователя.", Rejection(accounts));
        }

        /// <summary>
        /// Answer records and dismisses the message box raised by a failed save.
        /// </summary>
        private static void Save(RecordEditForm editor, List<string> messages)
        {
            using (Answer(messages))
                Click(editor, "btnSave");
        }

        /// <summary>
        /// Returns the validation message, or null when the input passes. Other exception types
        /// propagate.
        /// </summary>
        private static string Rejection(RecordEditForm editor)
        {
            try
            {
                Call(editor, "ValidateUserInput");
                return null;
            }
            catch (ArgumentException ex)
            {
                return ex.Message;
            }
        }
    }
}
