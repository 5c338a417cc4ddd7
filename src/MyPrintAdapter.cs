/*
 * Turns the logger data held in a USBDevice into a multi-page PDF for the Android print framework.
 * OnLayout works out the page count from the first channel's sample count, creates a new
 * PrintedPdfDocument for the chosen paper and reports the layout. OnWrite then draws only the
 * requested pages and copies the finished PDF to the destination descriptor. The pages are a graph
 * page, a summary page, and tables of samples: 38 on the first table page and 40 on each later
 * full page. OnFinish closes the document, so OnLayout must run before OnWrite, and again after
 * OnFinish.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Print;
using Android.Print.Pdf;
using Android.Runtime;
using Android.Systems;
using Android.Widget;
using Java.IO;
using static Android.Graphics.Pdf.PdfDocument;

namespace Zalrorex
{
	/// <summary>
	/// Every drawing method reads dev.myChannelInfo[0], so the device passed in needs at least one
	/// channel; a second channel, when present, adds a column to the tables.
	/// </summary>
	public class MyPrintAdapter : PrintDocumentAdapter
	{
		Context context;
		PrintedPdfDocument pdfDocument;
		/// <summary>
		/// Page total from the last OnLayout; the next layout compares against it, and every footer
		/// prints it as the denominator.
		/// </summary>
		int pageCount;
		USBDevice dev;
		/// <summary>
		/// Paper size in mils (thousandths of an inch) from the media size chosen in the latest
		/// layout.
		/// </summary>
		int width;
		int height;
		/// <summary>
		/// Sample count of the first channel, set in OnWrite before the table pages are drawn;
		/// drawDataPage1 and drawDataPageEnd bound their rows by it.
		/// </summary>
		int numofData;

		public MyPrintAdapter(Context context, USBDevice dev)
		{
			this.context = context;
			this.dev = dev;
		}

		public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
		{
			// This local hides the field, so the previous total is still there for the comparison
			// below. Worked example: 100 samples give 100 - 38 = 62, and 62 % 40 = 22, so 62 / 40
			// + 4 = 5 pages: graph, summary, rows 1-38, rows 39-78 and rows 79-100. With 118
			// samples the remainder is 0, so 80 / 40 + 3 = 5 pages, the last one full. Up to 38
			// samples fit on the first table page, so three pages suffice.
			int pageCount;
			if (dev.myChannelInfo[0].channelData.Count <= 38)
			{
				pageCount = 3;
			}
			else if ((dev.myChannelInfo[0].channelData.Count - 38) % 40 == 0)
			{
				pageCount = ((dev.myChannelInfo[0].channelData.Count - 38) / 40) + 3;
			}
			else
			{
				pageCount = ((dev.myChannelInfo[0].channelData.Count - 38) / 40) + 4;
			}
			width = newAttributes.GetMediaSize().WidthMils;
			height = newAttributes.GetMediaSize().HeightMils;
			// A new document is made on every layout so its page size follows the new attributes;
			// the new document starts with no pages.
			pdfDocument = new PrintedPdfDocument(context, newAttributes);
			// Compares the new page count and attributes with those of the last layout, so the
			// framework re-requests pages when either changed.
			bool layoutChanged = !(pageCount == this.pageCount) || !newAttributes.Equals(oldAttributes);
			this.pageCount = pageCount;

			PrintDocumentInfo pdi = new PrintDocumentInfo.Builder("Zalrorex SummaryReport.pdf").
					SetContentType(PrintContentType.Document).
					SetPageCount(pageCount).Build();
			callback.OnLayoutFinished(pdi, layoutChanged);
		}

		public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
		{
			// A page is drawn only when some requested range includes its zero-based index, so a
			// request for indices 3 to 4 draws just those two; index 0 is the graph and index 1
			// the summary.
			if (pageRangesContainPage(0, pages))
			{
				PdfDocument.Page mpage = pdfDocument.StartPage(0);
				Canvas canvas = mpage.Canvas;
				drawGraph(0, canvas);
				pdfDocument.FinishPage(mpage);
			}
			if (pageRangesContainPage(1, pages))
			{
				PdfDocument.Page mpage = pdfDocument.StartPage(1);
				Canvas canv = mpage.Canvas;
				drawPage2(1, canv);
				pdfDocument.FinishPage(mpage);
			}

			// Set here, after the fixed pages and before any table page, because the table methods
			// read it.
			numofData = dev.myChannelInfo[0].channelData.Count;
			if (pageRangesContainPage(2, pages))
			{
				PdfDocument.Page mpage = pdfDocument.StartPage(2);

				drawDataPage1(2, mpage.Canvas);
				pdfDocument.FinishPage(mpage);
			}
			// firstRow is the index of the first sample on the next data page. It grows by 40 for
			// each middle page even if that page is not drawn, so the last page still starts at
			// the right row.
			int firstRow = 38;
			// Middle pages exist only past 78 samples (38 on the first table page plus 40 on one
			// full page), and the loop stops before the last index, which is left to
			// drawDataPageEnd. With 100 samples and 5 pages, i takes only the value 3, which draws
			// rows 39-78 and leaves firstRow at 78.
			if (numofData > 78)
			{
				for (int i = 3; i < pageCount - 1; i++)
				{
					if (pageRangesContainPage(i, pages))
					{
						PdfDocument.Page mpage = pdfDocument.StartPage(i);
						Canvas canv = mpage.Canvas;

						drawAllData(i, canv, firstRow);
						pdfDocument.FinishPage(mpage);
					}
					firstRow = firstRow + 40;
				}
			}
			// Above 38 samples the last index is a table page; it gets rows from firstRow to the
			// end, which can be a full 40 rows, as with 78 or 118 samples.
			if (numofData > 38)
			{
				int lastpage = pageCount - 1;
				if (pageRangesContainPage(lastpage, pages))
				{
					PdfDocument.Page mpage = pdfDocument.StartPage(lastpage);

					drawDataPageEnd(lastpage, mpage.Canvas, firstRow);
					pdfDocument.FinishPage(mpage);
				}
			}

			try
			{
				// The PDF is rendered into memory first and then written to the descriptor in one
				// block. Only an IOException from this step goes to OnWriteFailed, and the early
				// return keeps OnWriteFinished from also being called.
				OutputStreamInvoker output = new OutputStreamInvoker(new FileOutputStream(destination.FileDescriptor));
				using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
				{
					pdfDocument.WriteTo(memory);
					byte[] bytes = memory.ToArray();
					output.Write(bytes, 0, bytes.Length);
				}
			}
			catch (System.IO.IOException ex)
			{
				callback.OnWriteFailed(ex.ToString());
				return;
			}

			// Reports the requested ranges as written, matching the pages drawn above.
			callback.OnWriteFinished(pages);
		}

		public override void OnFinish()
		{
			// Closing and clearing the document means a later OnWrite needs a fresh OnLayout to
			// recreate it.
			pdfDocument.Close();
			pdfDocument = null;
			base.OnFinish();
		}

		/// <summary>
		/// Ranges are inclusive at both ends; an empty array matches nothing, so no page is drawn.
		/// </summary>
		private bool pageRangesContainPage(int pageNumber, PageRange[] ranges)
		{
			for (int i = 0; i < ranges.Length; i++)
			{
				if (pageNumber >= ranges[i].Start && pageNumber <= ranges[i].End)
				{
					return true;
				}
			}
			return false;
		}

		private void drawGraph(int pageNumber, Canvas canvas)
		{
			// Coordinates are in PDF points measured from the top-left of the page.
			int positionYStart = 54;
			int positionXStart = 54;
			int positionXMid = width / 2;
			Paint paint = new Paint();
			paint.Color = Color.DarkBlue;
			paint.TextSize = 20;
			paint.SetTypeface(Typeface.Create("", TypefaceStyle.BoldItalic));
			canvas.DrawText("Northwind Instruments", positionXStart + 162, positionYStart, paint);
			paint.FilterBitmap = true;
			// Scale affects only what is drawn after it, so the title keeps its size while the
			// bitmap shrinks. The bitmap's offset is scaled too, which places it at about x 29.7,
			// y 65.4 (54 * 0.55 and 152 * 0.43).
			canvas.Scale(0.55f, 0.43f);
			// The image comes from the static mFunction.bitmapGraph and must be set before this
			// page is written; this method does not draw the graph itself.
			canvas.DrawBitmap(mFunction.bitmapGraph, positionXStart, positionYStart + 98, paint);
		}

		/// <summary>
		/// Lays out the summary page: blocks of logger, setting and measurement details in two
		/// columns 250 apart, then a boxed table with one value column per channel.
		/// </summary>
		private void drawPage2(int pageNum, Canvas canvas)
		{
			int positionYStart = 54;
			int positionXStart = 72;
			int positionXMid = 220;
			Paint paint = new Paint();
			paint.Color = Color.DarkBlue;
			paint.TextSize = 20;
			paint.SetTypeface(Typeface.Create("", TypefaceStyle.BoldItalic));
			canvas.DrawText("SUMMARY", positionXMid, positionYStart, paint);
			positionYStart = positionYStart + 30;
			paint.Color = Color.Blue;
			paint.TextSize = 15;
			paint.SetTypeface(Typeface.DefaultBold);
			canvas.DrawText("Logger Information:", positionXStart - 10, positionYStart, paint);
			Paint paintattr = new Paint();
			paintattr.TextSize = 13;
			paintattr.Color = Color.Black;
			Paint paint2 = new Paint();
			paint2.TextSize = 12;
			paint2.Color = Color.Black;
			paint2.SetTypeface(Typeface.DefaultBold);
			string deviceType = "Logger name: " + dev.deviceType;
			string description = "Description: " + dev.description;
			string serial = "Serial: " + dev.serialNumber;
			string configmode = "";
			// A usage mode of "The End" is printed as single use; any other value is printed
			// unchanged.
			if (dev.UsageMode == "The End")
				configmode = "Configured mode: Single use";
			else configmode = "Configured mode: " + dev.UsageMode;
			string firmware = "Firmware: " + dev.firmwareString;
			canvas.DrawText(deviceType, positionXStart, positionYStart + 20, paintattr);
			canvas.DrawText(description, positionXStart, positionYStart + 45, paintattr);
			canvas.DrawText(serial, positionXStart + 250, positionYStart + 45, paintattr);
			canvas.DrawText(firmware, positionXStart, positionYStart + 70, paintattr);
			canvas.DrawText(configmode, positionXStart + 250, positionYStart + 70, paintattr);
			canvas.DrawText("Setting information: ", positionXStart - 10, positionYStart + 100, paint);

			string unit = "Unit: " + dev.myChannelInfo[0].channelUnit;
			string timeSetting = "Setting time: " + dev.settingTime.ToString();
			string startDelay = "Start delay: " + dev.startDelay.ToString() + " minute";
			string runmode = "Run mode: " + dev.runMode;

			canvas.DrawText(unit, positionXStart, positionYStart + 125, paintattr);
			if (dev.deviceType != "PEXO-55A")
				canvas.DrawText(runmode, positionXStart + 250, positionYStart + 125, paintattr);
			canvas.DrawText(timeSetting, positionXStart, positionYStart + 150, paintattr);
			canvas.DrawText(startDelay, positionXStart + 250, positionYStart + 150, paintattr);

			canvas.DrawText("Measurement: ", positionXStart - 10, positionYStart + 180, paint);
			string startTime = "Start time: " + dev.startTime.ToString();
			string stopTime = "Stop time: " + dev.stopTime.ToString();
			// Custom TimeSpan format with escaped letters: 1 day, 2 hours, 3 minutes and 4 seconds
			// prints as 1d.2h:3m:4s.
			string runTime = "Elapsed time: " + dev.timeRun.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);
			string duration = "Duration: " + dev.durationDay.ToString() + "days " + dev.durationHour.ToString() + "hours";
			string interval = "Sample Interval: " + dev.intervalHour.ToString() + "h " + dev.intervalMin.ToString() + "m " + dev.intervalSec.ToString() + "s";
			string numberOfData = "Number of Data: " + dev.myChannelInfo[0].channelData.Count.ToString();

			canvas.DrawText(interval, positionXStart, positionYStart + 205, paintattr);
			canvas.DrawText(duration, positionXStart + 250, positionYStart + 205, paintattr);
			canvas.DrawText(startTime, positionXStart, positionYStart + 230, paintattr);
			canvas.DrawText(stopTime, positionXStart + 250, positionYStart + 230, paintattr);
			canvas.DrawText(runTime, positionXStart, positionYStart + 255, paintattr);
			canvas.DrawText(numberOfData, positionXStart + 250, positionYStart + 255, paintattr);

			// Quarantine figures are printed only for a device type equal to the first literal or
			// containing 53.
			if (dev.deviceType == "PEXO-48" || dev.deviceType.Contains("53"))
			{
				string quarantine = "Quarantine: " + dev.quarantine.ToString();
				string quarantinecounter = "Quanrantine counter: " + dev.quarantineCounter.ToString();
				canvas.DrawText(quarantine, positionXStart, positionYStart + 280, paintattr);
				canvas.DrawText(quarantinecounter, positionXStart + 250, positionYStart + 280, paintattr);
			}

			// The second column's heading depends on the device type string: the humidity type
			// gets Humidity, every other type gets Probe Temp.
			if (dev.myChannelInfo.Count > 1)
			{
				canvas.DrawText("Ambient Temp", positionXStart + 200, positionYStart + 310, paint);
				if (dev.deviceType != "PEXO-53rh")
					canvas.DrawText("Probe Temp", positionXStart + 350, positionYStart + 310, paint);
				else
					canvas.DrawText("Humidity", positionXStart + 350, positionYStart + 310, paint);
			}
			else
				canvas.DrawText("Ambient Temp", positionXStart + 200, positionYStart + 310, paint);

			canvas.DrawText("Total time alarm: ", positionXStart, positionYStart + 340, paintattr);
			// Each statistics row puts channel i at x = 72 + 210 + 150 * i, which is 282 for the
			// first channel and 432 for the second, under the headings at 272 and 422.
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].timesAlarm.ToString(), positionXStart + 210 + 150 * i, positionYStart + 340, paint2);
			canvas.DrawText("Total time low alarm: ", positionXStart, positionYStart + 365, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].timesLowAlarm.ToString(), positionXStart + 210 + 150 * i, positionYStart + 365, paint2);
			canvas.DrawText("Total time high alarm: ", positionXStart, positionYStart + 390, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].timesHighAlarm.ToString(), positionXStart + 210 + 150 * i, positionYStart + 390, paint2);

			canvas.DrawText("Highest temperature: ", positionXStart, positionYStart + 415, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].highestValue.ToString(), positionXStart + 210 + 150 * i, positionYStart + 415, paint2);
			canvas.DrawText("Lowest temperature: ", positionXStart, positionYStart + 440, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].lowestValue.ToString(), positionXStart + 210 + 150 * i, positionYStart + 440, paint2);
			canvas.DrawText("Median temperature: ", positionXStart , positionYStart + 465, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].medianValue.ToString(), positionXStart + 210 + 150 * i, positionYStart + 465, paint2);
			canvas.DrawText("Average temperature: ", positionXStart, positionYStart + 490, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].averageValue.ToString(), positionXStart + 210 + 150 * i, positionYStart + 490, paint2);
			canvas.DrawText("Mean kenetic Temperature: ", positionXStart, positionYStart + 515, paintattr);
			for (int i = 0; i < dev.myChannelInfo.Count; i++)
				canvas.DrawText(dev.myChannelInfo[i].mktValue.ToString(), positionXStart + 210 + 150 * i, positionYStart + 515, paint2);

			// The four lines frame the statistics table from x 62 to 530 and y 374 to 624 (84 +
			// 290 and 84 + 540).
			canvas.DrawLine(positionXStart - 10, positionYStart + 540, 530, positionYStart + 540, paint2);
			canvas.DrawLine(positionXStart - 10, positionYStart + 290, positionXStart - 10, positionYStart + 540, paint2);
			canvas.DrawLine(positionXStart - 10, positionYStart + 290, 530, positionYStart + 290, paint2);
			canvas.DrawLine(530, positionYStart + 290, 530, positionYStart + 540, paint2);
			paint.Reset();
			// The footer counts from one: page index 1 prints as Page 2/N.
			canvas.DrawText("Page " + (pageNum + 1).ToString() + "/" + pageCount.ToString(), 277, 810, paint);
		}

		/// <summary>
		/// First table page: a header row, then up to 38 samples, the first at y 126 and the 38th
		/// at y 792, just above the footer at 810.
		/// </summary>
		private void drawDataPage1(int pageNumber, Canvas canvas)
		{
			int positionYStart = 54;
			int positionXStart = 54;
			int positionXMid = canvas.Width / 2;
			Paint paint = new Paint();
			paint.TextSize = 20;
			paint.Color = Color.DarkBlue;
			paint.SetTypeface(Typeface.Create("", TypefaceStyle.BoldItalic));
			canvas.DrawText("VIEW DATA", positionXMid - 50, positionYStart, paint);
			paint.TextSize = 15;
			positionYStart = positionYStart + 36;
			canvas.DrawText("No.", positionXStart + 12, positionYStart, paint);
			canvas.DrawText("Time", positionXStart + 90, positionYStart, paint);
			canvas.DrawText("Ambient Temp(°" + dev.unit + ")", positionXStart + 220, positionYStart, paint);
			if (dev.myChannelInfo.Count > 1)
			{
				if (dev.deviceType != "PEXO-53rh")
					canvas.DrawText("Probe(°" + dev.unit + ")", positionXStart + 378, positionYStart, paint);
				else
					canvas.DrawText("Humidity(%)", positionXStart + 378, positionYStart, paint);
			}
			Paint paintData = new Paint();
			positionYStart = positionYStart + 18;
			int number = 0;
			// Capped at 38 so this page holds only its share; with 38 samples or fewer it lists
			// them all, and the page count leaves no later table page.
			if (numofData > 38)
			{
				number = 38;
			}
			else number = numofData;
			for (int i = 0; i < number; i++)
			{
				positionYStart = positionYStart + 18;
				canvas.DrawText((i + 1).ToString(), positionXStart + 12, positionYStart, paintData);
				// The row time is computed rather than stored: the start of the graph plus i
				// sample intervals, so with a 5-minute interval row i = 3 falls 900 seconds after
				// the start.
				canvas.DrawText(dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString(), positionXStart + 70, positionYStart, paintData);
				canvas.DrawText(dev.myChannelInfo[0].channelData[i].ToString(), positionXStart + 290, positionYStart, paintData);
				if (dev.myChannelInfo.Count > 1)
					canvas.DrawText(dev.myChannelInfo[1].channelData[i].ToString(), positionXStart + 402, positionYStart, paintData);
			}

			paint.Reset();
			canvas.DrawText("Page " + (pageNumber + 1).ToString() + "/" + pageCount.ToString(), 277, 810, paintData);
		}

		/// <summary>
		/// Last table page: rows from posStart to the final sample. It has no header, so the first
		/// row sits at y 72, and with 40 rows the last one lands at 774.
		/// </summary>
		private void drawDataPageEnd(int pageNumber, Canvas canvas, int posStart)
		{
			int positionYStart = 54;
			int positionXStart = 54;
			int positionXMid = canvas.Width / 2;
			Paint paintData = new Paint();
			for (int i = posStart; i < numofData; i++)
			{
				positionYStart = positionYStart + 18;
				canvas.DrawText((i + 1).ToString(), positionXStart + 12, positionYStart, paintData);
				canvas.DrawText(dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString(), positionXStart + 70, positionYStart, paintData);
				canvas.DrawText(dev.myChannelInfo[0].channelData[i].ToString(), positionXStart + 290, positionYStart, paintData);
				if (dev.myChannelInfo.Count > 1)
					canvas.DrawText(dev.myChannelInfo[1].channelData[i].ToString(), positionXStart + 402, positionYStart, paintData);
			}

			canvas.DrawText("Page " + (pageNumber + 1).ToString() + "/" + pageCount.ToString(), 277, 810, paintData);
		}

		/// <summary>
		/// Fills a full middle page with 40 rows from firstRow, one value column per channel; with
		/// a single channel the time column sits at x 144 instead of 124.
		/// </summary>
		private void drawAllData(int pageNumber, Canvas canvas, int firstRow)
		{
			int positionYStart = 54;
			int positionXStart = 54;
			int positionXMid = canvas.Width / 2;
			Paint paintData = new Paint();
			if (dev.myChannelInfo.Count > 1)
			{
				// Draws exactly 40 rows from firstRow onward; callers use this only for full middle
				// pages, so firstRow + 39 is within the data.
				for (int i = firstRow; i < firstRow + 40; i++)
				{
					positionYStart = positionYStart + 18;
					canvas.DrawText((i + 1).ToString(), positionXStart + 12, positionYStart, paintData);
					canvas.DrawText(dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString(), positionXStart + 70, positionYStart, paintData);
					canvas.DrawText(dev.myChannelInfo[0].channelData[i].ToString(), positionXStart + 290, positionYStart, paintData);
					canvas.DrawText(dev.myChannelInfo[1].channelData[i].ToString(), positionXStart + 402, positionYStart, paintData);
				}
			}
			else
			{
				for (int i = firstRow; i < firstRow + 40; i++)
				{
					positionYStart = positionYStart + 18;
					canvas.DrawText((i + 1).ToString(), positionXStart + 12, positionYStart, paintData);
					canvas.DrawText(dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds).ToString(), positionXStart + 90, positionYStart, paintData);
					canvas.DrawText(dev.myChannelInfo[0].channelData[i].ToString(), positionXStart + 290, positionYStart, paintData);
				}
			}
			canvas.DrawText("Page " + (pageNumber + 1).ToString() + "/" + pageCount.ToString(), 277, 810, paintData);
		}
	}
}
