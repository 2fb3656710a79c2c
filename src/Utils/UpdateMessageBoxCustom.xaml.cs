/*
 * Shows a modal update dialog whose message and buttons are chosen from flags on
 * OfflineModel.Instance: a download in progress, an update available (mandatory and/or
 * install-latest), or no update, which shows the running assembly version instead.
 * Update_MessageBox shows the window owned by the main window, waits, then maps the user's choice
 * to YES or NO. Only the Yes button yields YES.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Reflection;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;

namespace WinOfflineReader.Utils
{	
	public partial class UpdateMessageBoxCustom: Window
	{
		public static class Update_MessageBox
		{
			static UpdateMessageBoxCustom  msgBx = new UpdateMessageBoxCustom();

			public static MessageBoxResult Show()
			{				
				// A fresh window is built when the stored one is not active, so its layout
				// reflects the model flags at call time; the constructor reads them only once.
				if (!msgBx.IsActive)
					msgBx =  new UpdateMessageBoxCustom();
				var res = msgBx;
				res.Topmost = false;				
				res.ShowDialog();
				// ShowDialog blocks until the window closes; closing without a button leaves
				// lastResult at NO, the enum's zero value.
				if (msgBx.lastResult == MessageBoxResult.YES)
				{
					return MessageBoxResult.YES;
				}
				else
					return MessageBoxResult.NO;
			}


		}

		public enum MessageBoxResult
		{
			NO,
			YES
		}
		public MessageBoxResult lastResult;

		public UpdateMessageBoxCustom()
			{
				this.InitializeComponent();
			this.Loaded += UpdateMessageBoxCustom_Loaded;
			Owner = Application.Current.MainWindow;
			// The download check comes first, so a running download hides every update choice
			// regardless of the other flags.
			if (OfflineModel.Instance.downloadingFile) {
				messagedesc.Text = WinOfflineReader.Properties.Resources.Downloading_File_1 + "\n" + WinOfflineReader.Properties.Resources.Downloading_File_2;
				noBtn.Visibility = Visibility.Hidden;
				yesBtn.Visibility = Visibility.Hidden;
				Button_dock.Visibility = Visibility.Hidden;
				OK_Button_dock.Margin = new Thickness (0, -35, 50, 0);
			}
		else{
				if (OfflineModel.Instance.updateAvailable) {
				if (OfflineModel.Instance.mandatoryUpdate) {
					OK_Button_dock.Visibility = Visibility.Hidden;
					messagedesc.Text = WinOfflineReader.Properties.Resources.EBook_mandatory_update_message;
					noBtn.Visibility = Visibility.Hidden;
					yesBtn.Margin = new Thickness (80, 0, 0, 0);
				}

					// This runs after the mandatory block, so with mandatory and
					// install_Latestversion both true its text replaces the mandatory message.
					if (OfflineModel.Instance.install_Latestversion && OfflineModel.Instance.mandatoryUpdate) {
					OK_Button_dock.Visibility = Visibility.Hidden;
						messagedesc.Text = WinOfflineReader.Properties.Resources.Ebook_Install_Latest_Version_mandatory;
					noBtn.Visibility = Visibility.Hidden;
					yesBtn.Margin = new Thickness (80, 0, 0, 0);
				} else if (OfflineModel.Instance.install_Latestversion && !OfflineModel.Instance.mandatoryUpdate) {
					OK_Button_dock.Visibility = Visibility.Hidden;
					messagedesc.Text = WinOfflineReader.Properties.Resources.Ebook_Install_Latest_Version;
					noBtn.Visibility = Visibility.Visible;						                       
					yesBtn.Margin = new Thickness (60, 0, 0, 0);
				} else {
					// Reached when install_Latestversion is false; Yes and No keep their layout,
					// as set by the mandatory block or the XAML.
					OK_Button_dock.Visibility = Visibility.Hidden;
				}

			} else {				
				 messagehead.Text = WinOfflineReader.Properties.Resources.Current_Version + " - " + System.Reflection.Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
			     messagedesc.Text = WinOfflineReader.Properties.Resources.EBook_No_Update_Available;
			     noBtn.Visibility = Visibility.Hidden;
			     yesBtn.Visibility = Visibility.Hidden;
			     Button_dock.Visibility = Visibility.Hidden;
			     OK_Button_dock.Margin = new Thickness (0, -35, 50, 0);				     
				}
			}	   
		}

		void UpdateMessageBoxCustom_Loaded(object sender, RoutedEventArgs e)
		{
			// pub_Icon may be a relative or absolute path.
			imgIcon.Source = new BitmapImage(new Uri(OfflineModel.Instance.pub_Icon, UriKind.RelativeOrAbsolute));			
		}

		private void yesBtn_Click(object sender, RoutedEventArgs e)
		{
			lastResult = MessageBoxResult.YES;
			this.Close();
		}

		private void noBtn_Click(object sender, RoutedEventArgs e)
		{
			lastResult = MessageBoxResult.NO;
			this.Close();
		}

		private void okBtn_Click(object sender, RoutedEventArgs e)
		{			
			// OK means the same as No to the caller.
			lastResult = MessageBoxResult.NO;
			this.Close();
		}
	}
}
