using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OneGateLogin
{
    public class AutofillForm : Form
    {
        private IContainer components;
        private System.Windows.Forms.TextBox textUser;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Button btnOK;

        internal OneGateLoginView.Services.Credential Creadential { get; } =
            new OneGateLoginView.Services.Credential();



        public AutofillForm()
        {
            this.InitializeComponent();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Creadential.UserName = this.textUser.Text;
            Creadential.Password = this.textPassword.Text;
            this.Close();
        }

        [DllImport("user32", EntryPoint = "SetWindowLongPtrW", ExactSpelling = true, SetLastError = true)]
        private static extern nint SetWindowLongPtrW(nint hwnd, uint nIndex, nint dwNewLong);

        private void AutofillForm_Load(object sender, System.EventArgs e)
        {
            uint GWL_ID = unchecked((uint)-12);
            SetWindowLongPtrW(this.textUser.Handle, GWL_ID, 1001);
            SetWindowLongPtrW(this.textPassword.Handle, GWL_ID, 1002);
            SetWindowLongPtrW(this.btnOK.Handle, GWL_ID, 1003);
        }

        /// <summary>
        ///     使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">
        ///     マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定
        ///     します。
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        ///     デザイナー サポートに必要なメソッドです。このメソッドの内容を
        ///     コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.textUser = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textUser
            // 
            this.textUser.Location = new System.Drawing.Point(1, 1);
            this.textUser.Name = "textUser";
            this.textUser.Size = new System.Drawing.Size(100, 23);
            this.textUser.TabIndex = 0;
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(0, 26);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(100, 23);
            this.textPassword.TabIndex = 1;
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(0, 55);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // AutofillForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(129, 91);
            this.ControlBox = false;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.textUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutofillForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Example SecureBrowser";
            this.Load += new System.EventHandler(this.AutofillForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
