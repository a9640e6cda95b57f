using System;
using System.Drawing;
using System.Windows.Forms;
using Npgsql;

namespace SimpleDBViewer
{
    /// <summary>
    /// The sign-in window. On a valid login and password it fills UserSession.CurrentUser and
    /// closes with OK.
    /// </summary>
    public class LoginForm : Form
    {
        private Label lblTitle;
        private Panel pnlFields;
        private Label lblLogin;
        private TextBox txtLogin;
        private Label lblPassword;
        private TextBox txtPassword;
        private Panel pnlFooter;
        private Button btnLogin;
        private Button btnCancel;

        public LoginForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the login is trimmed. The password is sent exactly as typed, so surrounding spaces
        /// count.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            string login = txtLogin.Text.Trim();
            string password = txtPassword.Text;

            // Blank fields are refused before any connection is opened.
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Введите логин и пароль.", "Вход", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                AppUser user = FindUser(login, password);
                // No row means a wrong login, a wrong password or an inactive account. The query
                // cannot tell these apart, so one message covers all three.
                if (user == null)
                {
                    MessageBox.Show("Неверный логин или пароль, либо учётная запись отключена.", "Вход",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The session is set before closing with OK, and Program opens MainForm only on
                // OK.
                UserSession.CurrentUser = user;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppError.ToUserMessage(ex, "Не удалось выполнить вход."), "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns null when no active account matches. The password is hashed by
        /// dorritia_vs.fn_hash_password on the server, so the comparison happens in the query, not
        /// here.
        /// </summary>
        private AppUser FindUser(string login, string password)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(DbSettings.ConnectionString))
            {
                connection.Open();
                // role is cast to text so that ToString gives the plain name that UserSession
                // compares with "admin".
                using (NpgsqlCommand command = new NpgsqlCommand(@"
                    select user_id, login, role::text as role, driver_id
                    from dorritia_vs.app_users
                    where login = @login
                      and password_hash = dorritia_vs.fn_hash_password(cast(@password as text))
                      and is_active;", connection))
                {
                    command.Parameters.AddWithValue("@login", login);
                    command.Parameters.AddWithValue("@password", password);

                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                            return null;

                        return new AppUser
                        {
                            UserId = Convert.ToInt32(reader["user_id"]),
                            Login = reader["login"].ToString(),
                            Role = reader["role"].ToString(),
                            DriverId = reader["driver_id"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["driver_id"])
                        };
                    }
                }
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            lblTitle = new Label();
            pnlFields = new Panel();
            lblLogin = new Label();
            txtLogin = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            pnlFooter = new Panel();
            btnCancel = new Button();
            btnLogin = new Button();
            pnlFields.SuspendLayout();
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
            lblTitle.Size = new Size(420, 56);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Вход в систему";
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlFields
            // 
            pnlFields.BackColor = Color.White;
            pnlFields.Controls.Add(lblLogin);
            pnlFields.Controls.Add(txtLogin);
            pnlFields.Controls.Add(lblPassword);
            pnlFields.Controls.Add(txtPassword);
            pnlFields.Dock = DockStyle.Fill;
            pnlFields.Location = new Point(0, 56);
            pnlFields.Name = "pnlFields";
            pnlFields.Size = new Size(420, 112);
            pnlFields.TabIndex = 1;
            // 
            // lblLogin
            // 
            lblLogin.ForeColor = Color.FromArgb(51, 65, 85);
            lblLogin.Location = new Point(22, 24);
            lblLogin.Name = "lblLogin";
            lblLogin.Size = new Size(100, 24);
            lblLogin.Text = "Логин";
            lblLogin.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtLogin
            // 
            txtLogin.BorderStyle = BorderStyle.FixedSingle;
            txtLogin.Location = new Point(130, 24);
            txtLogin.Name = "txtLogin";
            txtLogin.Size = new Size(260, 24);
            txtLogin.TabIndex = 0;
            // 
            // lblPassword
            // 
            lblPassword.ForeColor = Color.FromArgb(51, 65, 85);
            lblPassword.Location = new Point(22, 64);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(100, 24);
            lblPassword.Text = "Пароль";
            lblPassword.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtPassword
            // 
            txtPassword.BorderStyle = BorderStyle.FixedSingle;
            txtPassword.Location = new Point(130, 64);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '•';
            txtPassword.Size = new Size(260, 24);
            txtPassword.TabIndex = 1;
            // 
            // pnlFooter
            // 
            pnlFooter.BackColor = Color.FromArgb(248, 250, 252);
            pnlFooter.Controls.Add(btnCancel);
            pnlFooter.Controls.Add(btnLogin);
            pnlFooter.Dock = DockStyle.Bottom;
            pnlFooter.Location = new Point(0, 168);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new Size(420, 72);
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
            btnCancel.Location = new Point(272, 17);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(124, 38);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnLogin
            // 
            btnLogin.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnLogin.BackColor = Color.FromArgb(37, 99, 235);
            btnLogin.FlatAppearance.BorderSize = 0;
            btnLogin.FlatStyle = FlatStyle.Flat;
            btnLogin.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            btnLogin.ForeColor = Color.White;
            btnLogin.Location = new Point(138, 17);
            btnLogin.Name = "btnLogin";
            btnLogin.Size = new Size(124, 38);
            btnLogin.TabIndex = 0;
            btnLogin.Text = "Войти";
            btnLogin.UseVisualStyleBackColor = false;
            btnLogin.Click += BtnLogin_Click;
            // 
            // LoginForm
            // 
            AcceptButton = btnLogin;
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = btnCancel;
            ClientSize = new Size(420, 240);
            Controls.Add(pnlFields);
            Controls.Add(pnlFooter);
            Controls.Add(lblTitle);
            Font = new Font("Segoe UI", 9.5F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Автошкола | Вход";
            pnlFields.ResumeLayout(false);
            pnlFields.PerformLayout();
            pnlFooter.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
