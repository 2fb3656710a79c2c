/*
 * Handles toolbar actions of the PDF reader view: picking a highlight colour, adding and removing
 * a bookmark on the current page, docking or toggling the sidebar, stamping a watermark image into
 * a document, and starting a print. Most handlers take the viewer from the first child of PDFGrid,
 * act on it, and call hideScreeens so other overlays close. Bookmark changes go through
 * PDFBookmarkCommand and then ReadInitCommand.getPDFBookMarks before the slider marks and sideView
 * are redrawn. The colour handlers keep note_color and OfflineModel.Instance.defaultColorCode
 * equal, and the bookmark and sidebar actions report insight events when
 * OfflineModel.Instance.Scholar is set.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using WinOfflineReader.Services;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Commands;

using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using WinOfflineReader.Model;
using pdftron.PDF.Annots;
using FontFamily = System.Windows.Media.FontFamily;
using pdftron.PDF.Tools;

using System.Windows.Interop;

namespace WinOfflineReader.View
{
	/// <summary>
	/// Pdf Viewer User Control Class
	/// </summary>
	public partial class PdfView : UserControl
	{
		/// <summary>
		/// Apply Highlight
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void N4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Swatch 4 gets its selected image and every other swatch from N1 to N7 is reset to
			// its normal image, so only one looks chosen; the N5, N6 and N7 handlers repeat this
			// pattern with the index shifted.
			N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel103.png", UriKind.Absolute));
			N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.Absolute));
			N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.Absolute));
			N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.Absolute));
			N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.Absolute));
			N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.Absolute));
			N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.Absolute));
			// The colour code is the swatch number, 4 here, and is stored both locally and as the
			// shared default.
			note_color = 4;
			OfflineModel.Instance.defaultColorCode = note_color;

		}

		/// <summary>
		/// Apply Highlight
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void N5_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel104.png", UriKind.Absolute));
			N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.Absolute));
			N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.Absolute));
			N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.Absolute));
			N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.Absolute));
			N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.Absolute));
			N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.Absolute));
			note_color = 5;
			OfflineModel.Instance.defaultColorCode = note_color;
		}

		/// <summary>
		/// Apply Highlight
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void N6_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel105.png", UriKind.Absolute));
			N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.Absolute));
			N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.Absolute));
			N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.Absolute));
			N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.Absolute));
			N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.Absolute));
			N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.Absolute));
			note_color = 6;
			OfflineModel.Instance.defaultColorCode = note_color;
		}

		/// <summary>
		/// Apply Highlight
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void N7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.Absolute));
			N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.Absolute));
			N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.Absolute));
			N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.Absolute));
			N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.Absolute));
			N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.Absolute));
			// N7 sets its selected image after resetting the others; the order has no effect
			// because each line targets a different control.
			N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel106.png", UriKind.Absolute));
			note_color = 7;
			OfflineModel.Instance.defaultColorCode = note_color;
		}

		/// <summary>
		/// Add Bookmark for current page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnBookmark_Click(object sender, RoutedEventArgs e)
		{
			// When the feature flag is off the click does nothing: the buttons keep their state
			// and no insight event is sent.
			if (!OfflineModel.Instance.bookmarkFeautureEnabled)
			{
				return;
			}

			// The buttons are swapped before the viewer check, so the toggle flips even when no
			// viewer is found below.
			btnBookmark.Visibility = Visibility.Hidden;
			btnBookmarked.Visibility = Visibility.Visible;

			PDFViewControl pdfView;
			// The viewer is taken as the first child of PDFGrid, and the cast assumes that child
			// is a PDFViewControl.
			pdfView = (PDFViewControl)PDFGrid.Children[0];

			hideScreeens();

			if (pdfView != null)
			{
				PDFBookmarkCommand cmd = new PDFBookmarkCommand();
				cmd.action = Enum.PDFBookmarkEvent.AddBookmark.Value;
				// The bookmark is tied to the page the viewer shows at the moment of the click.
				cmd.page_no = pdfView.GetCurrentPageNumber();
				cmd.execute();

				ReadInitCommand initcmd = new ReadInitCommand();
				// Bookmarks are reloaded right after the add command runs and before anything is
				// redrawn.
				initcmd.getPDFBookMarks();

				if (pdfView.sliderLine.IsLoaded)
				{
					// Scroll line
					pdfView.clearNotesandBookmarks();
					// Existing marks are cleared at once, but the bookmark and note marks are
					// drawn through BeginInvoke. They therefore run after this handler returns, in
					// the order queued: bookmarks first, then notes.
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						pdfView.bookmarkMarking();
					}));

					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						pdfView.NoteMarking();
					}));
				}
				//End sideview-Bookmark-New Page added
				sideView.addBookmark();
			}

			// Focus is taken back by this control so that the toolbar button no longer holds
			// keyboard focus.
			this.Focus();

			Console.WriteLine("btnBookmark_Click ::BOOKMARKADD");
			// CCR Insight
			if (OfflineModel.Instance.Scholar)
			{
				// The insight event is sent only for Scholar sessions, after the add path has run.
				CCRInsightCall(Enum.ScholarInsightType.BOOKMARKADD);
			}
		}

		/// <summary>
		/// Remove Bookmark for current page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnBookmarked_Click(object sender, RoutedEventArgs e)
		{
			PDFViewControl pdfView;
			pdfView = (PDFViewControl)PDFGrid.Children[0];

			hideScreeens();

			if (pdfView != null)
			{
				PDFBookmarkCommand cmd = new PDFBookmarkCommand();
				cmd.page_no = pdfView.GetCurrentPageNumber();
				// checkServerdetails decides the action: when it returns true the command is sent
				// as EditBookmark, otherwise as DeleteBookmark. In either case the buttons flip
				// back to the unbookmarked state.
				Boolean bookmarkFound = cmd.checkServerdetails();
				if (bookmarkFound)
				{
					cmd.action = Enum.PDFBookmarkEvent.EditBookmark.Value;
				}
				else
				{
					cmd.action = Enum.PDFBookmarkEvent.DeleteBookmark.Value;
				}
				btnBookmark.Visibility = Visibility.Visible;
				btnBookmarked.Visibility = Visibility.Hidden;
				cmd.execute();

				ReadInitCommand initcmd = new ReadInitCommand();
				initcmd.getPDFBookMarks();

				if (pdfView.sliderLine.IsLoaded)
				{
					// Scroll line
					pdfView.clearNotifications();
					// Unlike the add path, marks are redrawn at once by calling Line_Loaded
					// directly with null arguments after clearNotifications, rather than being
					// queued on the dispatcher.
					pdfView.Line_Loaded(null, null);
				}

				sideView.addBookmark();
			}

			this.Focus();

			Console.WriteLine("btnBookmarked_Click::BOOKMARKDELETE");
			// CCR Insight
			if (OfflineModel.Instance.Scholar)
			{
				CCRInsightCall(Enum.ScholarInsightType.BOOKMARKDELETE);
			}
		}

		/// <summary>
		/// Expant Sidebar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void imgPopin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The floating sidebar overlay is hidden because sideView is moved into the viewer's
			// docked navigation panel.
			sidebarBorder.Visibility = Visibility.Hidden;
			PDFViewControl pdfView;
			pdfView = (PDFViewControl)PDFGrid.Children[0];

			if (pdfView != null)
			{
				// Clearing sidebarGrid detaches sideView before it is handed to OpenNavibar,
				// because a WPF element can have only one parent panel.
				sidebarGrid.Children.Clear();
				sideView.Width = 400;
				sideView.searchBorder.Width = 380;
				sideView.SearchToc.Width = 350;
				// Heights follow the primary screen. With a 1080-pixel screen, noteScroll is 790,
				// TOC_Tree is 850, the three grids are 880 and sideView itself is 930.
				sideView.noteScroll.Height = SystemParameters.PrimaryScreenHeight - 290;
				sideView.TOC_Tree.Height = SystemParameters.PrimaryScreenHeight - 230;

				sideView.BkGrid.Height = SystemParameters.PrimaryScreenHeight - 200;
				sideView.HighlightGrid.Height = SystemParameters.PrimaryScreenHeight - 200;
				sideView.NoteGrid.Height = SystemParameters.PrimaryScreenHeight - 200;


				sideView.Height = SystemParameters.PrimaryScreenHeight - 150;


				pdfView.OpenNavibar(sideView);
				// isSideBarVisible tracks the docked mode only; the overlay opened by
				// btnSidebar_Click leaves it unchanged.
				isSideBarVisible = true;
			}
		}

		/// <summary>
		/// Show Toggle SideBar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSidebar_Click(object sender, RoutedEventArgs e)
		{
			PDFViewControl pdfView;
			pdfView = (PDFViewControl)PDFGrid.Children[0];

			if (pdfView != null)
			{
				// There are three states: an open overlay is closed, a docked navibar is closed
				// and the layout restored, and otherwise the overlay is opened.
				if (sidebarBorder.IsVisible == true)
				{
					hideScreeens();
				}
				else
				{
					if (pdfView.IsNaviOpen == true)
					{
						pdfView.CloseNavibar();

						isSideBarVisible = false;

						// With the navibar gone, the preview grid returns to a 10-pixel left
						// margin before popOut is called.
						prevgrid.Margin = new Thickness(10, 0, 0, 0);
						popOut();
					}
					else
					{
						hideScreeens();

						sidebarBorder.Visibility = Visibility.Visible;

						sidebarGrid.Children.Clear();
						// Both grids are cleared so that sideView is detached from whichever one
						// held it before it is added to the overlay.
						pdfView.sidebarGrid.Children.Clear();
						sidebarGrid.Children.Add(sideView);
						Console.WriteLine("PDf TOC OPENN ::");
						// CCR Insight
						if (OfflineModel.Instance.Scholar)
						{
							CCRInsightCall(Enum.ScholarInsightType.TOCLISTCLICK);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stamps a downloaded image onto the first pages of doc at the corner or centre named by
		/// settings.watermarkImagePosition.
		/// </summary>
		private void WaterMarkImage(pdftron.PDF.PDFDoc doc, PrintModel settings)
		{
			WebClient webClient = new WebClient();
			// The image is fetched on every call and saved as x.png in the temp folder. Download
			// or write errors arise here, outside the try, so they reach the caller.
			byte[] imageBytes = webClient.DownloadData("http://www.watermark-source.example/superpng/pnggrad16rgb.png");
			string imagePath = Path.Combine(Path.GetTempPath(), "x.png");
			File.WriteAllBytes(imagePath, imageBytes.ToArray());
			try
			{
				using (pdftron.PDF.ElementBuilder eb = new pdftron.PDF.ElementBuilder())
				{ // Used to build new Element objects
					using (pdftron.PDF.ElementWriter writer = new pdftron.PDF.ElementWriter())
					{ // Used to write Elements to the page
						int page_count = doc.GetPageCount();
						// At most two pages are stamped: a 10-page document gets pages 1 and 2,
						// and a 1-page document gets only page 1.
						if (page_count > 2)
						{

							page_count = 2;
						}
						for (int pageNum = 1; pageNum <= page_count; ++pageNum)
						{
							//watermark image
							pdftron.PDF.Page currentPage = doc.GetPage(pageNum);
							// Each page gets its own Begin and End pair, and the image is written
							// into that page's content between them.
							writer.Begin(currentPage);
							pdftron.PDF.Image x1 = pdftron.PDF.Image.Create(doc, imagePath);
							pdftron.PDF.Element img;
							switch (settings.watermarkImagePosition)
							{

								case "MID":
									// Matrix2D(w,0,0,h,x,y) scales the image's unit square to its
									// pixel size and places its lower-left corner at x,y, with the
									// PDF origin at the page's bottom-left. On a 612 by 792 page
									// with a 100 by 50 image, MID gives x 256 and y 371.
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), currentPage.GetPageWidth() / 2 - x1.GetImageWidth() / 2, currentPage.GetPageHeight() / 2 - x1.GetImageHeight() / 2));
									break;
								case "TL":
									// Top positions subtract the image height from the page height
									// so the image ends at the top edge; right positions subtract
									// the image width in the same way.
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), 0, currentPage.GetPageHeight() - x1.GetImageHeight()));
									break;
								case "TR":
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), currentPage.GetPageWidth() - x1.GetImageWidth(), currentPage.GetPageHeight() - x1.GetImageHeight()));
									break;
								case "BL":
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), 0, 0));
									break;
								case "BR":
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), currentPage.GetPageWidth() - x1.GetImageWidth(), 0));
									break;
								// Any other position code, including null, falls back to centring
								// the image.
								default:
									img = eb.CreateImage(x1, new pdftron.Common.Matrix2D(x1.GetImageWidth(), 0, 0, x1.GetImageHeight(), currentPage.GetPageWidth() / 2 - x1.GetImageWidth() / 2, currentPage.GetPageHeight() / 2 - x1.GetImageHeight() / 2));
									break;
							}
							writer.WritePlacedElement(img);
							writer.End();
						}
					}
				}
			}
			catch (pdftron.Common.PDFNetException ex)
			{
				// PDFNet errors are only written to the console and are not rethrown.
				Console.WriteLine("Message :---:" + ex.ToString());
			}

		}

		/// <summary>
		/// Preview View for print
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			// Print settings are loaded for the current user and book before the range type is
			// checked.
			PrintBooksCommand.loadPrintmodel(ReaderViewModel.Instance.Book.user_id, ReaderViewModel.Instance.Book.dams_id);
			// PERCENTAGE and PAGES range types go through the preview panel; any other value
			// prints straight away through PrintSettingCommand with the viewer and cpPdfPath.
			if (PrintModel.Instance.pageRangeType == "PERCENTAGE" || PrintModel.Instance.pageRangeType == "PAGES")
			{
				if (printPreView.Visibility != Visibility.Visible)
				{
					// printValidation runs before the panel becomes visible, and a second click
					// while the panel is shown closes it through hideScreeens.
					this.printValidation();
					printPreView.Visibility = Visibility.Visible;
				}
				else
				{
					hideScreeens();
				}
			}
			else
			{
				PDFViewControl pdfView;
				pdfView = (PDFViewControl)PDFGrid.Children[0];
				PrintSettingCommand command = new PrintSettingCommand();
				command.execute(pdfView, cpPdfPath);
				// Overlays are hidden after the direct print command returns.
				hideScreeens();
			}
		}
	}
}
