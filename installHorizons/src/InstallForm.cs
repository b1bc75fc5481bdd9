/*
 * Builds a window holding 31 hidden picture boxes, each loading its image from the form's embedded
 * resources under the key "pbN.Image" and placed at a fixed point, several partly off the client
 * area.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace installHorizons
{
	public class InstallForm : Form
	{
		private PictureBox pb26;

		private PictureBox pb22;

		private PictureBox pb23;

		private PictureBox pb24;

		private PictureBox pb25;

		private PictureBox pb21;

		private PictureBox pb20;

		private PictureBox pb12;

		private PictureBox pb13;

		private PictureBox pb14;

		private PictureBox pb15;

		private PictureBox pb16;

		private PictureBox pb17;

		private PictureBox pb18;

		private PictureBox pb1;

		private PictureBox pb2;

		private PictureBox pb28;

		private PictureBox pb27;

		private PictureBox pb19;

		private PictureBox pb29;

		private PictureBox pb30;

		private PictureBox pb31;

		private PictureBox pb6;

		private PictureBox pb3;

		private PictureBox pb4;

		private PictureBox pb5;

		private PictureBox pb7;

		private PictureBox pb8;

		private PictureBox pb9;

		private PictureBox pb10;

		private PictureBox pb11;

		/// <summary>
		/// Stays null here, so Dispose skips it; the picture boxes are released through the form's
		/// Controls collection in base.Dispose.
		/// </summary>
		private Container components = null;

		public InstallForm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout is suspended while the boxes are configured and added, then resumed without
		/// forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(typeof(InstallForm));
			pb26 = new System.Windows.Forms.PictureBox();
			pb22 = new System.Windows.Forms.PictureBox();
			pb23 = new System.Windows.Forms.PictureBox();
			pb24 = new System.Windows.Forms.PictureBox();
			pb25 = new System.Windows.Forms.PictureBox();
			pb21 = new System.Windows.Forms.PictureBox();
			pb20 = new System.Windows.Forms.PictureBox();
			pb12 = new System.Windows.Forms.PictureBox();
			pb13 = new System.Windows.Forms.PictureBox();
			pb14 = new System.Windows.Forms.PictureBox();
			pb15 = new System.Windows.Forms.PictureBox();
			pb16 = new System.Windows.Forms.PictureBox();
			pb17 = new System.Windows.Forms.PictureBox();
			pb18 = new System.Windows.Forms.PictureBox();
			pb1 = new System.Windows.Forms.PictureBox();
			pb2 = new System.Windows.Forms.PictureBox();
			pb28 = new System.Windows.Forms.PictureBox();
			pb27 = new System.Windows.Forms.PictureBox();
			pb19 = new System.Windows.Forms.PictureBox();
			pb29 = new System.Windows.Forms.PictureBox();
			pb30 = new System.Windows.Forms.PictureBox();
			pb31 = new System.Windows.Forms.PictureBox();
			pb6 = new System.Windows.Forms.PictureBox();
			pb3 = new System.Windows.Forms.PictureBox();
			pb4 = new System.Windows.Forms.PictureBox();
			pb5 = new System.Windows.Forms.PictureBox();
			pb7 = new System.Windows.Forms.PictureBox();
			pb8 = new System.Windows.Forms.PictureBox();
			pb9 = new System.Windows.Forms.PictureBox();
			pb10 = new System.Windows.Forms.PictureBox();
			pb11 = new System.Windows.Forms.PictureBox();
			SuspendLayout();
			pb26.Image = (System.Drawing.Image)resourceManager.GetObject("pb26.Image");
			pb26.Location = new System.Drawing.Point(253, 157);
			pb26.Name = "pb26";
			pb26.TabIndex = 81;
			pb26.TabStop = false;
			pb26.Visible = false;
			pb22.Image = (System.Drawing.Image)resourceManager.GetObject("pb22.Image");
			pb22.Location = new System.Drawing.Point(308, 268);
			pb22.Name = "pb22";
			pb22.TabIndex = 80;
			pb22.TabStop = false;
			pb22.Visible = false;
			pb23.Image = (System.Drawing.Image)resourceManager.GetObject("pb23.Image");
			pb23.Location = new System.Drawing.Point(340, 228);
			pb23.Name = "pb23";
			pb23.TabIndex = 79;
			pb23.TabStop = false;
			pb23.Visible = false;
			pb24.Image = (System.Drawing.Image)resourceManager.GetObject("pb24.Image");
			pb24.Location = new System.Drawing.Point(356, 188);
			pb24.Name = "pb24";
			pb24.TabIndex = 78;
			pb24.TabStop = false;
			pb24.Visible = false;
			pb25.Image = (System.Drawing.Image)resourceManager.GetObject("pb25.Image");
			pb25.Location = new System.Drawing.Point(316, 68);
			pb25.Name = "pb25";
			pb25.TabIndex = 77;
			pb25.TabStop = false;
			pb25.Visible = false;
			pb21.Image = (System.Drawing.Image)resourceManager.GetObject("pb21.Image");
			pb21.Location = new System.Drawing.Point(188, 252);
			pb21.Name = "pb21";
			pb21.TabIndex = 76;
			pb21.TabStop = false;
			pb21.Visible = false;
			pb20.Image = (System.Drawing.Image)resourceManager.GetObject("pb20.Image");
			pb20.Location = new System.Drawing.Point(245, 149);
			pb20.Name = "pb20";
			pb20.TabIndex = 75;
			pb20.TabStop = false;
			pb20.Visible = false;
			pb12.Image = (System.Drawing.Image)resourceManager.GetObject("pb12.Image");
			pb12.Location = new System.Drawing.Point(36, 44);
			pb12.Name = "pb12";
			pb12.TabIndex = 62;
			pb12.TabStop = false;
			pb12.Visible = false;
			pb13.Image = (System.Drawing.Image)resourceManager.GetObject("pb13.Image");
			pb13.Location = new System.Drawing.Point(44, 52);
			pb13.Name = "pb13";
			pb13.TabIndex = 63;
			pb13.TabStop = false;
			pb13.Visible = false;
			pb14.Image = (System.Drawing.Image)resourceManager.GetObject("pb14.Image");
			pb14.Location = new System.Drawing.Point(52, 60);
			pb14.Name = "pb14";
			pb14.TabIndex = 64;
			pb14.TabStop = false;
			pb14.Visible = false;
			pb15.Image = (System.Drawing.Image)resourceManager.GetObject("pb15.Image");
			pb15.Location = new System.Drawing.Point(60, 68);
			pb15.Name = "pb15";
			pb15.TabIndex = 65;
			pb15.TabStop = false;
			pb15.Visible = false;
			pb16.Image = (System.Drawing.Image)resourceManager.GetObject("pb16.Image");
			pb16.Location = new System.Drawing.Point(68, 76);
			pb16.Name = "pb16";
			pb16.TabIndex = 66;
			pb16.TabStop = false;
			pb16.Visible = false;
			pb17.Image = (System.Drawing.Image)resourceManager.GetObject("pb17.Image");
			pb17.Location = new System.Drawing.Point(76, 84);
			pb17.Name = "pb17";
			pb17.TabIndex = 67;
			pb17.TabStop = false;
			pb17.Visible = false;
			pb18.Image = (System.Drawing.Image)resourceManager.GetObject("pb18.Image");
			pb18.Location = new System.Drawing.Point(84, 92);
			pb18.Name = "pb18";
			pb18.TabIndex = 68;
			pb18.TabStop = false;
			pb18.Visible = false;
			pb1.Image = (System.Drawing.Image)resourceManager.GetObject("pb1.Image");
			pb1.Location = new System.Drawing.Point(-164, -52);
			pb1.Name = "pb1";
			pb1.Size = new System.Drawing.Size(101, 51);
			pb1.TabIndex = 51;
			pb1.TabStop = false;
			pb1.Visible = false;
			pb2.Image = (System.Drawing.Image)resourceManager.GetObject("pb2.Image");
			pb2.Location = new System.Drawing.Point(-44, -36);
			pb2.Name = "pb2";
			pb2.TabIndex = 52;
			pb2.TabStop = false;
			pb2.Visible = false;
			pb28.Image = (System.Drawing.Image)resourceManager.GetObject("pb28.Image");
			pb28.Location = new System.Drawing.Point(108, 140);
			pb28.Name = "pb28";
			pb28.TabIndex = 71;
			pb28.TabStop = false;
			pb28.Visible = false;
			pb27.Image = (System.Drawing.Image)resourceManager.GetObject("pb27.Image");
			pb27.Location = new System.Drawing.Point(-132, 164);
			pb27.Name = "pb27";
			pb27.Size = new System.Drawing.Size(101, 50);
			pb27.TabIndex = 70;
			pb27.TabStop = false;
			pb27.Visible = false;
			pb19.Image = (System.Drawing.Image)resourceManager.GetObject("pb19.Image");
			pb19.Location = new System.Drawing.Point(92, 100);
			pb19.Name = "pb19";
			pb19.TabIndex = 69;
			pb19.TabStop = false;
			pb19.Visible = false;
			pb29.Image = (System.Drawing.Image)resourceManager.GetObject("pb29.Image");
			pb29.Location = new System.Drawing.Point(-44, 52);
			pb29.Name = "pb29";
			pb29.TabIndex = 72;
			pb29.TabStop = false;
			pb29.Visible = false;
			pb30.Image = (System.Drawing.Image)resourceManager.GetObject("pb30.Image");
			pb30.Location = new System.Drawing.Point(-4, 172);
			pb30.Name = "pb30";
			pb30.TabIndex = 73;
			pb30.TabStop = false;
			pb30.Visible = false;
			pb31.Image = (System.Drawing.Image)resourceManager.GetObject("pb31.Image");
			pb31.Location = new System.Drawing.Point(-12, 84);
			pb31.Name = "pb31";
			pb31.TabIndex = 74;
			pb31.TabStop = false;
			pb31.Visible = false;
			pb6.Image = (System.Drawing.Image)resourceManager.GetObject("pb6.Image");
			pb6.Location = new System.Drawing.Point(-12, -4);
			pb6.Name = "pb6";
			pb6.TabIndex = 56;
			pb6.TabStop = false;
			pb6.Visible = false;
			pb3.Image = (System.Drawing.Image)resourceManager.GetObject("pb3.Image");
			pb3.Location = new System.Drawing.Point(-36, -28);
			pb3.Name = "pb3";
			pb3.TabIndex = 53;
			pb3.TabStop = false;
			pb3.Visible = false;
			pb4.Image = (System.Drawing.Image)resourceManager.GetObject("pb4.Image");
			pb4.Location = new System.Drawing.Point(-28, -20);
			pb4.Name = "pb4";
			pb4.TabIndex = 54;
			pb4.TabStop = false;
			pb4.Visible = false;
			pb5.Image = (System.Drawing.Image)resourceManager.GetObject("pb5.Image");
			pb5.Location = new System.Drawing.Point(-20, -12);
			pb5.Name = "pb5";
			pb5.TabIndex = 55;
			pb5.TabStop = false;
			pb5.Visible = false;
			pb7.Image = (System.Drawing.Image)resourceManager.GetObject("pb7.Image");
			pb7.Location = new System.Drawing.Point(-4, 4);
			pb7.Name = "pb7";
			pb7.TabIndex = 57;
			pb7.TabStop = false;
			pb7.Visible = false;
			pb8.Image = (System.Drawing.Image)resourceManager.GetObject("pb8.Image");
			pb8.Location = new System.Drawing.Point(4, 12);
			pb8.Name = "pb8";
			pb8.TabIndex = 58;
			pb8.TabStop = false;
			pb8.Visible = false;
			pb9.Image = (System.Drawing.Image)resourceManager.GetObject("pb9.Image");
			pb9.Location = new System.Drawing.Point(12, 20);
			pb9.Name = "pb9";
			pb9.TabIndex = 59;
			pb9.TabStop = false;
			pb9.Visible = false;
			pb10.Image = (System.Drawing.Image)resourceManager.GetObject("pb10.Image");
			pb10.Location = new System.Drawing.Point(20, 28);
			pb10.Name = "pb10";
			pb10.TabIndex = 60;
			pb10.TabStop = false;
			pb10.Visible = false;
			pb11.Image = (System.Drawing.Image)resourceManager.GetObject("pb11.Image");
			pb11.Location = new System.Drawing.Point(28, 36);
			pb11.Name = "pb11";
			pb11.TabIndex = 61;
			pb11.TabStop = false;
			pb11.Visible = false;
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(536, 454);
			base.Controls.Add(pb26);
			base.Controls.Add(pb22);
			base.Controls.Add(pb23);
			base.Controls.Add(pb24);
			base.Controls.Add(pb25);
			base.Controls.Add(pb21);
			base.Controls.Add(pb20);
			base.Controls.Add(pb12);
			base.Controls.Add(pb13);
			base.Controls.Add(pb14);
			base.Controls.Add(pb15);
			base.Controls.Add(pb16);
			base.Controls.Add(pb17);
			base.Controls.Add(pb18);
			base.Controls.Add(pb1);
			base.Controls.Add(pb2);
			base.Controls.Add(pb28);
			base.Controls.Add(pb27);
			base.Controls.Add(pb19);
			base.Controls.Add(pb29);
			base.Controls.Add(pb30);
			base.Controls.Add(pb31);
			base.Controls.Add(pb6);
			base.Controls.Add(pb3);
			base.Controls.Add(pb4);
			base.Controls.Add(pb5);
			base.Controls.Add(pb7);
			base.Controls.Add(pb8);
			base.Controls.Add(pb9);
			base.Controls.Add(pb10);
			base.Controls.Add(pb11);
			Name = "res";
			Text = "res";
			ResumeLayout(false);
		}
	}
}
