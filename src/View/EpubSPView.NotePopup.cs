/*
 * Builds the note editor popup inside the Gecko browser's page and places it near the reader's
 * current position. It selects the stored range again, removes any earlier popup, and works out
 * the popup's left and top from the scroll offsets, swipe mode and table-of-contents visibility.
 * The popup is built from detached DOM elements: a close image, a title, a textarea, and a bottom
 * bar with seven colour swatches and a save button. The swatch for SelectedHLObj's colour is
 * marked, and that colour is written to OfflineModel.Instance.epubhilightColor. The method then
 * updates currentHtmlElement from the range and finally attaches the popup to the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gecko;
using Gecko.DOM;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
  public partial class EpubSPView
  {
    /// <summary>
    /// When elem is null the popup follows the current text selection; otherwise it follows elem's
    /// bounding box.
    /// </summary>
    private void ShowNotePopup(GeckoHtmlElement elem = null)
    {
      // Each new popup starts as unedited, so any earlier typing does not carry over.
      isTxtEdited = false;
      browser.Window.Selection.RemoveAllRanges();
      browser.Window.Selection.AddRange(range);
      RemoveNotePopup();
      // The stored range is selected again after RemoveNotePopup so that GetRangeAt(0) below reads
      // that range, whatever that call did to the selection.
      browser.Window.Selection.RemoveAllRanges();
      browser.Window.Selection.AddRange(range);
      // Both branches give viewport-relative coordinates, which are compared with browserWidth
      // below.
      var selRect = elem == null ? browser.Window.Selection.GetRangeAt(0).BoundingClientRect : elem.GetBoundingClientRect();

      System.Drawing.Rectangle firstElem = OfflineModel.Instance.epubSwipeMode == true ? browser.Document.GetHtmlElementById("firstElem").GetBoundingClientRect() : new System.Drawing.Rectangle(0, selRect.Top, 0, selRect.Height);



      Uri btnSaveUri;
      Uri btnCancelUri = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images//windowsCloseBtn.png");
      // This close-button image is later given to btnCancel through btnSaveUri.
      Uri myUri = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/windowsCloseBtn.png");

      // A custom tag name is used, so the popup's layout comes only from the inline style set
      // below.
      GeckoElement notePopupDiv = browser.Document.CreateElement("NotePopupView");

      // Keeps a reference to the popup in myNotElement so other members can reach it after this
      // method returns.
      myNotElement = notePopupDiv;

      // The popup is a fixed 490 by 490 pixel square; w also sets the swatch bar width and the
      // save button offset.
      int w = 490;
      int h = 490;

      // Subtracting zero before the square root leaves sqrt(ScrollY²), which is the absolute
      // vertical scroll in whole pixels.
      yB = (int)Math.Sqrt(Math.Pow((double)browser.Window.ScrollY, 2) - Math.Pow((double)0, 2));

      if (OfflineModel.Instance.epubSwipeMode)
      {
        // Compares the selection's horizontal centre with the middle of the viewport to choose
        // which side the popup opens on.
        if ((selRect.Left + (selRect.Width / 2)) < (browserWidth / 2))
        {
          // Left half: the popup starts at the left edge of the visible page plus the epub margin,
          // for example ScrollX 2400 and margin 20 give left 2420.
          distAB = (int)Math.Sqrt(Math.Pow((double)browser.Window.ScrollX, 2) - Math.Pow((double)0, 2)) + OfflineModel.Instance.epubMargin;
        }
        else
        {
          // Right half: the popup's right edge lines up with the viewport's right edge, for
          // example ScrollX 2400, browserWidth 1200 and w 490 give 3110.
          distAB = browser.Window.ScrollX + browserWidth - w;
        }
      }
      else
      {
        // Without swipe mode the popup is centred horizontally, for example browserWidth 1200
        // gives 600 - 245 = 355.
        distAB = (browserWidth / 2) - (w / 2);
      }

      btnSaveUri = myUri;




      // Places the top 10px below the visible top in both branches, for example scroll 0 gives 10
      // and scroll 300 gives 310.
      if (yB <= 0)
      {
        yB = 10;
      }
      else
      {
        yB = yB + 10;

      }


      GeckoButtonElement btnSave;
      GeckoTextAreaElement txtDescription;
      GeckoElement colorStackDiv;
      GeckoImageElement btnCancel;
      GeckoImageElement imgAdd0;
      GeckoImageElement imgAdd1;
      GeckoImageElement imgAdd2;
      GeckoImageElement imgAdd3;
      GeckoImageElement imgAdd4;
      GeckoImageElement imgAdd5;
      GeckoImageElement imgAdd6;
      GeckoElement bottomDiv;
      GeckoHtmlElement h5Title;

      // When the table of contents is visible, the computed distAB is ignored and the popup is
      // pinned to left 0.
      if (ReaderView.IsTocVisible)
      {
        int LeftX = 0;
        // Every property is marked !important so the book's own stylesheets cannot restyle the
        // popup, and the z-index is the largest 32-bit value so it stays above page content.
        notePopupDiv.SetAttribute("Style", @"-moz-user-select: none !important; user-select: none !important;pointer-events: initial !important;font-size:initial !important;text-align:initial !important;background:lightgray !important;z-index: 2147483647 !important;border:1px solid transparent !important;width:" + w.ToString() + @"px !important;Height:" + h.ToString() + @"px !important;position:absolute !important;z-index: 2147483647 !important;left:" + LeftX.ToString() + @"px !important;top:" + (yB).ToString() + @"px !important; border-radius: 4px !important");

      }
      else
      {
        notePopupDiv.SetAttribute("Style", @"-moz-user-select: none !important; user-select: none !important;pointer-events: initial !important;font-size:initial !important;text-align:initial !important;background:lightgray !important;z-index: 2147483647 !important;border:1px solid transparent !important;width:" + w.ToString() + @"px !important;Height:" + h.ToString() + @"px !important;position:absolute !important;z-index: 2147483647 !important;left:" + distAB.ToString() + @"px !important;top:" + (yB).ToString() + @"px !important; border-radius: 4px !important");

      }
      // The save button sits at w - 95 = 395px inside the swatch bar, to the right of the last
      // swatch.
      btnSave = (GeckoButtonElement)browser.Document.CreateElement("button");
      btnSave.SetAttribute("Style", @"z-index: 2147483647 !important; width:55px !important;height:25px !important; position:absolute !important;margin-left:" + (w - 95).ToString() + @"px !important; color:black !important; font-size:12px !important;font-family:helvetica !important; border-radius: 3px !important; text-align:center !important; background-color: #f1eeee; border:1px solid #4ca8bb; vertical-align:middle !important; line-height:0px !important;");
      btnSave.Id = "btnSave";
      // Save starts disabled; it is enabled elsewhere.
      btnSave.Disabled = true;
      btnSave.InnerHtml = Properties.Resources.Save;

      // The textarea is pushed down 37px so it sits below the close image and title, and fills
      // most of the 490px popup.
      txtDescription = (GeckoTextAreaElement)browser.Document.CreateElement("textarea");
      txtDescription.SetAttribute("Style", @"pointer-events: initial !important; z-index: 2147483647 !important;font-family:helvetica !important; font-size:18px !important; margin-top:37px !important;margin-right:5px !important;background: #FFF !important;position:relative !important; margin-left:5px !important;outline: none !important;Width:480px !important; Height:402px !important;overflow:hidden !important;Border-width:0px !important;Border-color:darkgray !important;border-style:solid !important;overflow-y:auto !important;resize:none !important;-moz-border-radius: 1px !important; border-radius: 1px !important; -webkit-box-shadow: none !important;-moz-box-shadow: none !important;box-shadow: none !important;color:black !important;");
      txtDescription.Id = "txtDescription";

      // The id notepopupColorStack lets page script or other members find the swatch bar.
      colorStackDiv = browser.Document.CreateElement("colorStackDiv");
      colorStackDiv.SetAttribute("id", "notepopupColorStack");
      colorStackDiv.SetAttribute("Style", "text-align:initial !important;z-index: 2147483647 !important;background-color:transparent !important; position:absolute !important; width:" + w.ToString() + "px !important;height:60px !important;margin:0px !important; left:0px; top:0px; display:block;");

      btnCancel = (GeckoImageElement)browser.Document.CreateElement("img");
      btnCancel.SetAttribute("Style", @"background:transparent !important;z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:460px !important;margin-top:5px !important;");
      // The close image shows myUri's image, taken through btnSaveUri.
      btnCancel.Src = btnSaveUri.AbsoluteUri;
      btnCancel.Id = "btnCancel";

      // The seven swatches img0 to img6 sit about 40px apart; each calls the page's changeImage()
      // when clicked, and their ids match the indices used below.
      imgAdd0 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd0.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;position:absolute !important;margin-left:0px !important;height:25px !important; ");
      imgAdd0.SetAttribute("onclick", "changeImage()");
      imgAdd0.SetAttribute("id", "img0");
      imgAdd0.Src = urlNorViolet.AbsoluteUri;

      imgAdd1 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd1.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:40px !important;");
      imgAdd1.SetAttribute("onclick", "changeImage()");
      imgAdd1.SetAttribute("id", "img1");
      imgAdd1.Src = urlNorBlue.AbsoluteUri;

      imgAdd2 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd2.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:82px !important;");
      imgAdd2.SetAttribute("onclick", "changeImage()");
      imgAdd2.SetAttribute("id", "img2");
      imgAdd2.Src = urlNorGreen.AbsoluteUri;

      imgAdd3 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd3.SetAttribute("onclick", "changeImage()");
      imgAdd3.SetAttribute("id", "img3");
      imgAdd3.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;position:absolute !important;margin-left:122px !important;height:25px !important; ");
      imgAdd3.Src = urlNorYellow.AbsoluteUri;

      imgAdd4 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd4.SetAttribute("onclick", "changeImage()");
      imgAdd4.SetAttribute("id", "img4");
      imgAdd4.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:162px !important;");
      imgAdd4.Src = urlNorRed.AbsoluteUri;

      imgAdd5 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd5.SetAttribute("onclick", "changeImage()");
      imgAdd5.SetAttribute("id", "img5");
      imgAdd5.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:202px !important;");
      imgAdd5.Src = urlNorUnderline.AbsoluteUri;

      imgAdd6 = (GeckoImageElement)browser.Document.CreateElement("img");
      imgAdd6.SetAttribute("onclick", "changeImage()");
      imgAdd6.SetAttribute("id", "img6");
      imgAdd6.SetAttribute("Style", @"z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:242px !important;");
      imgAdd6.Src = urlNorNoColor.AbsoluteUri;

      // A note with no stored colour defaults to yellow, and the yellow swatch img3 is shown as
      // selected.
      if (SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color == null)
      {
        OfflineModel.Instance.epubhilightColor = "#ffff55";
        imgAdd3.Src = urlSelYellow.AbsoluteUri;
      }
      else
      {
        // The stored colour is compared in lower case, so "#DFBDF9" and "#dfbdf9" both select
        // violet; each case marks one swatch and writes the same value to epubhilightColor.
        switch (SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color.ToLower())
        {
          case "#dfbdf9":
            OfflineModel.Instance.epubhilightColor = "#dfbdf9";
            imgAdd0.Src = urlSelViolet.AbsoluteUri;
            break;
          case "#ff0000":
            OfflineModel.Instance.epubhilightColor = "#ff0000";
            imgAdd4.Src = urlSelRed.AbsoluteUri;
            break;
          case "#91ec88":
            OfflineModel.Instance.epubhilightColor = "#91ec88";
            imgAdd2.Src = urlSelGreen.AbsoluteUri;
            break;
          case "#78b4f3":
            OfflineModel.Instance.epubhilightColor = "#78b4f3";
            imgAdd1.Src = urlSelBlue.AbsoluteUri;
            break;
          case "#ffff55":
            OfflineModel.Instance.epubhilightColor = "#ffff55";
            imgAdd3.Src = urlSelYellow.AbsoluteUri;
            break;
          case "underline":
            OfflineModel.Instance.epubhilightColor = "underline";
            imgAdd5.Src = urlSelUnderline.AbsoluteUri;
            break;
          // An empty colour string means no highlight, and swatch img6 is marked.
          case "":
            OfflineModel.Instance.epubhilightColor = "";
            imgAdd6.Src = urlSelNocolor.AbsoluteUri;
            break;
          // Any colour not listed falls back to yellow, as the null case does.
          default:
            OfflineModel.Instance.epubhilightColor = "#ffff55";
            imgAdd3.Src = urlSelYellow.AbsoluteUri;
            break;
        }
      }


      // The append order sets the DOM order of the swatches, followed by the save button.
      colorStackDiv.AppendChild(imgAdd0);
      colorStackDiv.AppendChild(imgAdd1);
      colorStackDiv.AppendChild(imgAdd2);
      colorStackDiv.AppendChild(imgAdd3);
      colorStackDiv.AppendChild(imgAdd4);
      colorStackDiv.AppendChild(imgAdd5);
      colorStackDiv.AppendChild(imgAdd6);
      colorStackDiv.AppendChild(btnSave);

      // bottomDiv is anchored to the popup's bottom edge and holds the swatch bar.
      bottomDiv = browser.Document.CreateElement("bottomDiv");
      bottomDiv.SetAttribute("Style", @"background-color:transparent !important; z-index: 2147483647 !important; position:absolute !important; margin:0px; bottom:0px; left:10px; height:35px; width:450px; display:block; !important;");
      bottomDiv.AppendChild(colorStackDiv);

      // The close image is appended first, then the title, textarea and bottom bar, and this order
      // sets their DOM order inside the popup.
      notePopupDiv.AppendChild(btnCancel);
      h5Title = (GeckoHtmlElement)browser.Document.CreateElement("h5");
      h5Title.SetAttribute("Style", @"background-color:transparent !important; z-index:99999999999 !important;color:gray !important;position:absolute !important;margin-top:10px !important;left:200px !important;font-size:14 !important;font-family:helvetica!important; background-color : transparent  !important;");
      h5Title.InnerHtml = Properties.Resources.CreateNote;
      notePopupDiv.AppendChild(h5Title);
      notePopupDiv.AppendChild(txtDescription);
      notePopupDiv.AppendChild(bottomDiv);
      notePopupDiv.SetAttribute("id", "notePopupDiv");
      // y holds the top of the first rectangle of currentHtmlElement that overlaps the range.
      int y = 0;

      // Only the first range rectangle that overlaps currentHtmlElement is used; if none overlaps,
      // currentHtmlElement stays the same.
      foreach (var item in range.ClientRects)
      {
        var intersecting = currentHtmlElement.ClientRects.Where(a => a.IntersectsWith(item));
        if (intersecting.Count() > 0)
        {
          y = intersecting.FirstOrDefault().Y;
          // Looks for an element in the document tree whose bounding-box top is exactly y.
          var element = browser.Document.FindFirstChildInTree<GeckoHtmlElement>(q => q.GetBoundingClientRect().Y == y);
          // If no element matches, the previous currentHtmlElement is kept, so it never becomes
          // null here.
          currentHtmlElement = element ?? currentHtmlElement;
          break;
        }
      }

      // The popup only appears on the page now; until this append every element built above was
      // detached.
      browser.Document.Body.AppendChild(notePopupDiv);
    }
  }

}
