using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SimpleDBViewer.Tests
{
    public class SearchExportTests : DbTest
    {
        [Fact]
        public void ExamSearchFiltersByDriverSchoolResultAndDates()
        {
            MainForm form = OpenSearchTab();
            DataGridView grid = Grid(form, "dgvSearch");
            // Rows come newest first. Exams 1 and 2 are one driver's first and second attempts.
            Assert.Equal(new[] { "3", "2", "1" }, Column(grid, "exam_id"));
            Assert.Equal(new[] { "1", "2", "1" }, Column(grid, "attempt_number"));
            Assert.Equal(new[] { "26", "23", "23" }, Column(grid, "driver_age"));

            // Lower-case "иван" still matches, so the driver filter ignores case and matches part
            // of the name.
            Get<TextBox>(form, "txtDriverFilter").Text = "иван";
            Click(form, "btnSearch");
            Assert.Equal(new[] { "2", "1" }, Column(Grid(form, "dgvSearch"), "exam_id"));

            Get<TextBox>(form, "txtSchoolFilter").Text = "форс";
            Click(form, "btnSearch");
            // Filters combine, and no exam of that driver is at a school matching "форс".
            Assert.Empty(Column(Grid(form, "dgvSearch"), "exam_id"));

            Click(form, "btnReset");
            // Reset clears every filter, so all three exams return.
            Assert.Equal(3, Grid(form, "dgvSearch").Rows.Count);

            Get<ComboBox>(form, "cmbResultFilter").SelectedItem = "сдан";
            DateTimePicker from = Get<DateTimePicker>(form, "dtFrom");
            DateTimePicker to = Get<DateTimePicker>(form, "dtTo");
            from.Value = new DateTime(2024, 3, 1);
            // A date bound applies only while its picker is checked.
            from.Checked = true;
            to.Value = new DateTime(2024, 4, 1);
            to.Checked = true;
            Click(form, "btnSearch");
            Assert.Equal(new[] { "2" }, Column(Grid(form, "dgvSearch"), "exam_id"));
        }

        [Fact]
        public void CsvExportWritesVisibleColumnsWithCaptionsAndQuoting()
        {
            // A name containing a quote and the separator forces CSV quoting.
            Exec("update dorritia_vs.driving_schools set school_name = 'Школа \"Руль\"; центр' where school_id = 2");
            MainForm form = OpenMainForm("admin", "admin");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            List<string> messages = new List<string>();
            Timer saved = null;

            using (OnModal(dialog =>
            {
                // The file-name box is the only editable combo box in the save dialog.
                dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                // The answer is armed here because the success box appears only after the dialog
                // closes.
                saved = Answer(messages);
                dialog.AcceptButton.PerformClick();
            }))
            {
                Click(form, "btnExportTable");
            }
            saved.Dispose();

            byte[] bytes = File.ReadAllBytes(path);
            File.Delete(path);
            // The file starts with a UTF-8 byte order mark, so spreadsheet programs read the
            // Cyrillic text correctly.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            // Headers are captions, and hidden id columns are left out. ';' separates the fields,
            // and a quoted field doubles its inner quotes. The null address and phone become empty
            // fields.
            Assert.Equal(
                "Название автошколы;Адрес;Телефон\r\n" +
                "Автошкола Старт;ул. Ленина, 1;+7 900 111-22-33\r\n" +
                "\"Школа \"\"Руль\"\"; центр\";;\r\n",
                Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Replace(Environment.NewLine, "\r\n"));
            Assert.Equal("Экспорт выполнен: CSV-файл сохранён:\n" + path, messages.Single());
        }

        [Fact]
        public void CsvExportOfNoRowsWritesNoFile()
        {
            MainForm form = OpenSearchTab();
            Get<TextBox>(form, "txtDriverFilter").Text = "нет такого";
            Click(form, "btnSearch");
            List<string> messages = new List<string>();

            using (Answer(messages))
                Click(form, "btnExportSearch");

            // With no rows the export stops at this notice, before any save dialog opens.
            Assert.Equal("Информация: Нет данных для экспорта.", messages.Single());
        }

        private static MainForm OpenSearchTab()
        {
            MainForm form = OpenMainForm("admin", "admin");
            Get<TabControl>(form, "tabControl").SelectedTab = Get<TabPage>(form, "tabSearch");
            // Lets the tab change run its handlers, which fill the search grid.
            Application.DoEvents();
            return form;
        }
    }
}
