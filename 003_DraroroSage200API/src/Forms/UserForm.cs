/*
 * Dialog for editing one User's username and password. The User constructor fills in the username
 * and leaves the password box empty, so every save needs the password typed again. Save checks
 * that both fields are non-empty, copies them onto the user, calls Update and closes with OK. Any
 * error, including the validation messages, is shown through Utils.Alert and keeps the dialog
 * open. The Verify Password button checks the typed text against the stored hash and shows the
 * boolean result.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Sage.Accounting.Common.Forms;
using Sage.Accounting.DataModel;

using Sage.Common.Controls;

using Draroro.Sage200.WebAPI.Setup.Core;
using Draroro.Sage200.API.Models;
using Draroro.Sage200.Licensing;
using Sage.ObjectStore.Controls;

namespace Draroro.Sage200.API.Forms
{
	public class UserForm : BaseLicensedForm
	{

		#region Fields

		TWAPISetting twapiSettings;
		User user;

		private System.ComponentModel.IContainer components = null;
		private Sage.Common.Controls.Button btnCancel;
		private Sage.Common.Controls.Button btnSave;
		private Sage.Common.Controls.GroupBox grpUser;
		private Sage.Common.Controls.Button btnGeneratePassword;
		private Sage.ObjectStore.Controls.MaskedTextBox txtPassword;
		private Sage.Common.Controls.Label lblPassword;
		private Sage.ObjectStore.Controls.MaskedTextBox txtUsername;
		private Sage.Common.Controls.Label lblUsername;

		#endregion


		#region Constructors

		public UserForm() : base(LicenseTypeEnum.API)
		{
			InitializeComponent();

			twapiSettings = TWAPISettings.Fetch();
		}

		public UserForm(User User) : this()
		{
			user = User;
			txtUsername.Text = user.Username;

			// Enabled only when the user already has a stored hash to verify against.
			btnGeneratePassword.Enabled = !string.IsNullOrEmpty(user.PasswordHash);
		}

		#endregion


		#region Event Handlers

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// On a form shown with ShowDialog, setting DialogResult closes it.
			DialogResult = DialogResult.Cancel;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				#region Validation

				if (string.IsNullOrEmpty(txtUsername.Text))
					throw new DataException("Username and password must be completed.");

				if (string.IsNullOrEmpty(txtPassword.Text))
					throw new DataException("Username and password must be completed.");

				#endregion

				user.Username = txtUsername.Text;
				user.Password = txtPassword.Text;

				user.Update();

				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		private void btnGeneratePassword_Click(object sender, EventArgs e)
		{
			try
			{
				// Shows "True" or "False" from verifying the typed password against the stored
				// hash; an empty box is passed as is.
				MessageBox.Show(IdentityPasswordHasher.Verify(user.PasswordHash, txtPassword.Text).ToString(), "Password Verification", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		#endregion


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}


		#region Designer

		private void InitializeComponent()
		{
			this.btnSave = new Sage.Common.Controls.Button();
			this.btnCancel = new Sage.Common.Controls.Button();
			this.grpUser = new Sage.Common.Controls.GroupBox();
			this.btnGeneratePassword = new Sage.Common.Controls.Button();
			this.txtPassword = new Sage.ObjectStore.Controls.MaskedTextBox();
			this.lblPassword = new Sage.Common.Controls.Label();
			this.txtUsername = new Sage.ObjectStore.Controls.MaskedTextBox();
			this.lblUsername = new Sage.Common.Controls.Label();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
			this.buttonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.panelContent.SuspendLayout();
			this.grpUser.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.btnCancel);
			this.buttonPanel.Controls.Add(this.btnSave);
			this.buttonPanel.Location = new System.Drawing.Point(0, 177);
			this.buttonPanel.Size = new System.Drawing.Size(345, 48);
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.grpUser);
			this.mainPanel.Size = new System.Drawing.Size(345, 165);
			// 
			// panelContent
			// 
			this.panelContent.Location = new System.Drawing.Point(5, 35);
			this.panelContent.Size = new System.Drawing.Size(345, 225);
			// 
			// btnSave
			// 
			this.btnSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnSave.Location = new System.Drawing.Point(10, 11);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(65, 26);
			this.btnSave.TabIndex = 0;
			this.btnSave.Text = "Save";
			this.btnSave.ToolTipText = "Save";
			this.btnSave.Type = Sage.Common.Controls.ButtonType.Save;
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
			this.btnCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(270, 11);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(65, 26);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Type = Sage.Common.Controls.ButtonType.Cancel;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// grpUser
			// 
			this.grpUser.Controls.Add(this.btnGeneratePassword);
			this.grpUser.Controls.Add(this.txtPassword);
			this.grpUser.Controls.Add(this.lblPassword);
			this.grpUser.Controls.Add(this.txtUsername);
			this.grpUser.Controls.Add(this.lblUsername);
			this.grpUser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpUser.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpUser.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.grpUser.IgnoreTextFormatting = false;
			this.grpUser.Location = new System.Drawing.Point(10, 0);
			this.grpUser.Name = "grpUser";
			this.grpUser.Size = new System.Drawing.Size(325, 154);
			this.grpUser.TabIndex = 0;
			this.grpUser.TabStop = false;
			// 
			// btnGeneratePassword
			// 
			this.btnGeneratePassword.AutoSize = true;
			this.btnGeneratePassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnGeneratePassword.Location = new System.Drawing.Point(187, 80);
			this.btnGeneratePassword.Name = "btnGeneratePassword";
			this.btnGeneratePassword.Size = new System.Drawing.Size(103, 26);
			this.btnGeneratePassword.TabIndex = 12;
			this.btnGeneratePassword.Text = "Verify Password";
			this.btnGeneratePassword.UseVisualStyleBackColor = true;
			this.btnGeneratePassword.Click += new System.EventHandler(this.btnGeneratePassword_Click);
			// 
			// txtPassword
			// 
			this.txtPassword.BackColor = System.Drawing.SystemColors.Window;
			this.txtPassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtPassword.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtPassword.Location = new System.Drawing.Point(90, 54);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(200, 20);
			this.txtPassword.TabIndex = 11;
			// 
			// lblPassword
			// 
			this.lblPassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblPassword.IgnoreTextFormatting = false;
			this.lblPassword.Location = new System.Drawing.Point(25, 58);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(60, 14);
			this.lblPassword.TabIndex = 10;
			this.lblPassword.Text = "Password:";
			this.lblPassword.ToolTip = "";
			// 
			// txtUsername
			// 
			this.txtUsername.BackColor = System.Drawing.SystemColors.Window;
			this.txtUsername.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtUsername.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtUsername.Location = new System.Drawing.Point(90, 28);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(200, 20);
			this.txtUsername.TabIndex = 9;
			// 
			// lblUsername
			// 
			this.lblUsername.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblUsername.IgnoreTextFormatting = false;
			this.lblUsername.Location = new System.Drawing.Point(25, 32);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(59, 14);
			this.lblUsername.TabIndex = 8;
			this.lblUsername.Text = "Username:";
			this.lblUsername.ToolTip = "";
			// 
			// UserForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(355, 265);
			this.Name = "UserForm";
			this.Text = "User";
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
			this.buttonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.panelContent.ResumeLayout(false);
			this.grpUser.ResumeLayout(false);
			this.grpUser.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

	}
}
