using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Zalrorex.Fragments;

namespace Zalrorex
{
    [Activity(Label = "graph Activity", Theme = "@style/GraphTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GraphActivity : AppCompatActivity
    {
        private DrawerLayout drawerLayout;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private NavigationView navigationView;
        /// <summary>
        /// The one record loaded in OnCreate and filled in place there. The same reference is then
        /// passed to every fragment and to the PDF task, so they all see the computed statistics
        /// and timing fields.
        /// </summary>
        private USBDevice dev;
        /// <summary>
        /// A new task is created for each report request, because an AsyncTask instance can be
        /// executed only once.
        /// </summary>
        private CreattingPDFFile createPdfFile;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GraphActivity);

            // Two file formats are accepted. A ".hidmpl" extension (compared case-sensitively) is
            // read with BinaryFormatter, and any other extension is read as text and parsed.
            if (Path.GetExtension(mFunction.filePath) == ".hidmpl")
            {
                try
                {
                    using (Stream openStream = File.Open(mFunction.filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        // The binder limits which types the stream may create. A file that names
                        // any other type throws inside Deserialize, and that exception is rethrown
                        // out of OnCreate.
                        binaryFormatter.Binder = new DataFileBinder();
                        dev = (USBDevice)binaryFormatter.Deserialize(openStream);
                    }
                }
                catch { throw; }
            }
            else
            {
                string s = File.ReadAllText(mFunction.filePath);
                bool haveEncrypt = false;
                // The text is decoded with mFunction.DecodeFrom64 before parsing.
                // USBDevice.destroyDevice runs after decoding and before the parser builds the new
                // record.
                s = mFunction.DecodeFrom64(s);
                USBDevice.destroyDevice();
                dev = mFunction.Convert_String_2_My_rData(ref s, ref haveEncrypt);
            }

            // Both empty-data checks show a dialog whose OK button finishes the activity.
            // Returning here skips the statistics and the drawer setup, and OnStart checks again
            // so the graph fragment is not built.
            if (dev.myChannelInfo == null)
            {
                ShowDialog("Empty data");
                return;
            }

            // Channel 0 is the reference channel. Its reading count drives the median index, the
            // data-table rows and the graph start time, so an empty channel 0 counts as empty
            // data.
            if (dev.myChannelInfo[0].channelData.Count < 1)
            {
                ShowDialog("Empty data");
                return;
            }

            // A year of 1 means startofGraph still holds default(DateTime). In that case the
            // timing fields are rebuilt from their split day/hour/minute/second parts, and each
            // TimeSpan is rebuilt only when it is zero or negative.
            if (dev.startofGraph.Year == 1)
            {
                if (dev.timeRun.TotalSeconds <= 0)
                {
                    dev.timeRun = new TimeSpan(dev.runtimeDay, dev.runtimeHour, dev.runtimeMinute, dev.runtimeSecond);
                }

                if (dev.tttAlarmNtc.TotalSeconds <= 0)
                {
                    dev.tttAlarmNtc = new TimeSpan(dev.totalAlarmDay, dev.totalAlarmHour, dev.totalAlarmMinute, dev.totalAlarmSecond);
                }

                if (dev.lowAlarmNtc.TotalSeconds <= 0)
                {
                    dev.lowAlarmNtc = new TimeSpan(dev.belowAlarmDay, dev.belowAlarmHour, dev.belowAlarmMinute, dev.belowAlarmSecond);
                }

                // Any unit string other than "Fahrenheit", including "Celsius", maps to "C". The
                // letter appears in the PDF data-table column headers.
                dev.unit = dev.myChannelInfo[0].channelUnit == "Fahrenheit" ? "F" : "C";

                if(dev.interval.TotalSeconds == 0)
                {
                    // The interval is rebuilt from its split parts only when it is zero. For
                    // example, 0 h, 5 m and 30 s give 330 seconds.
                    dev.interval = TimeSpan.FromSeconds(dev.intervalHour * 3600 + dev.intervalMin * 60 + dev.intervalSec);
                }


                // The stop time is rebuilt when it equals default or the fixed placeholder
                // compared on this line. It becomes start time plus run time plus start delay in
                // minutes, so a start of 10:00 with a 2 h run and a 15 min delay gives 12:15.
                if (dev.stopTime == default(DateTime) || dev.stopTime == new DateTime(1, 1, 1, 1, 1, 1))
                {
                    dev.stopTime = dev.startTime.Add(dev.timeRun).AddMinutes(dev.delayMinutes);
                }

                // Counts back from the stop time so that the last reading falls exactly on it.
                // With 5 readings every 60 s and a stop of 12:00:00, the offset is -5×60+60 = -240
                // s, so the graph starts at 11:56:00 and the readings sit at 11:56 through 12:00.
                dev.startofGraph = dev.stopTime.AddSeconds((-dev.myChannelInfo[0].channelData.Count) * dev.interval.TotalSeconds + dev.interval.TotalSeconds);
            }

            // Repeated outside the block above so that files whose startofGraph was already set
            // still get a stop time. Inside that block the stop time is already filled, so this
            // test is false there.
            if (dev.stopTime == default(DateTime) || dev.stopTime == new DateTime(1, 1, 1, 1, 1, 1))
            {
                dev.stopTime = dev.startTime.Add(dev.timeRun).AddMinutes(dev.delayMinutes);
            }

            // Reading count of channel 0. It is used for every channel below.
            int countDev = dev.myChannelInfo[0].channelData.Count;

            // Applies only to one device type when channel 0 has alarms, quarantine is nonzero and
            // overMemory is "No". The counter is raised to the number of out-of-range readings on
            // channel 0 but is never lowered.
            if (dev.deviceType == "PEXO-45" && dev.myChannelInfo[0].hasAlarm && dev.quarantine != 0 && dev.overMemory == "No")
            {
                int highCount = dev.myChannelInfo[0].channelData.Where(x => x > dev.myChannelInfo[0].channelHA).Count();
                int lowCount = dev.myChannelInfo[0].channelData.Where(x => x < dev.myChannelInfo[0].channelLA).Count();
                if (dev.quarantineCounter < highCount + lowCount)
                {
                    dev.quarantineCounter = lowCount + highCount;
                }
            }

            // Three device types have channel 1's alarm switched off, so its alarm times below
            // come out as zero. This indexes myChannelInfo[1] and so needs at least two channels.
            if (dev.deviceType == "PEXO-47" || dev.deviceType == "PEXO-20" || dev.deviceType == "PEXO-59")
            {
                dev.myChannelInfo[1].hasAlarm = false;
            }

            // Each channel's statistics are written in place on dev. The fragments and the PDF
            // report later read them from there.
            for (int i = 0; i < dev.myChannelInfo.Count; i++)
            {
                if (dev.myChannelInfo[i].hasAlarm)
                {
                    // The limits are strict, so a reading equal to channelHA or channelLA counts
                    // as neither high nor low. Each out-of-range reading stands for one interval:
                    // with a 60 s interval, 3 high and 2 low readings give 300 s total, 120 s low
                    // and 180 s high.
                    int highCount = dev.myChannelInfo[i].channelData.Where(x => x > dev.myChannelInfo[i].channelHA).Count();
                    int lowCount = dev.myChannelInfo[i].channelData.Where(x => x < dev.myChannelInfo[i].channelLA).Count();
                    dev.myChannelInfo[i].timesAlarm = TimeSpan.FromSeconds((lowCount + highCount) * dev.interval.TotalSeconds);
                    dev.myChannelInfo[i].timesLowAlarm = TimeSpan.FromSeconds((lowCount) * dev.interval.TotalSeconds);
                    dev.myChannelInfo[i].timesHighAlarm = TimeSpan.FromSeconds((highCount) * dev.interval.TotalSeconds);
                }
                else
                {
                    dev.myChannelInfo[i].timesAlarm = TimeSpan.FromSeconds(0);
                    dev.myChannelInfo[i].timesLowAlarm = TimeSpan.FromSeconds(0);
                    dev.myChannelInfo[i].timesHighAlarm = new TimeSpan();
                }

                // countDev is channel 0's count, yet it guards and indexes the statistics of every
                // channel, including the median position below.
                if (countDev > 0)
                {
                    // The average is rounded to two decimals. Max and Min are kept unrounded.
                    dev.myChannelInfo[i].averageValue = Math.Round(dev.myChannelInfo[i].channelData.Average(), 2);
                    dev.myChannelInfo[i].highestValue = dev.myChannelInfo[i].channelData.Max();
                    dev.myChannelInfo[i].lowestValue = dev.myChannelInfo[i].channelData.Min();

                    // The median comes from a sorted copy, so channelData keeps its recorded order
                    // for the graph and the table. For 5 readings it takes sorted[2]; for the
                    // sorted values [1,2,3,4] it gives (2+3)/2 = 2.5.
                    double[] sorted = dev.myChannelInfo[i].channelData.OrderBy(x => x).ToArray();
                    if (countDev > 2)
                    {
                        if (countDev % 2 != 0)
                        {
                            dev.myChannelInfo[i].medianValue = sorted[countDev / 2];
                        }
                        else
                        {
                            dev.myChannelInfo[i].medianValue =
                                (sorted[(countDev / 2) - 1] + sorted[countDev / 2]) /
                                2;
                        }
                    }
                    else if (countDev > 0 && countDev <= 2)
                    {
                        // With one or two readings, the first reading in recorded order is used,
                        // not the mean of the two.
                        dev.myChannelInfo[i].medianValue = dev.myChannelInfo[i].channelData[0];
                    }
                    else
                    {
                        dev.myChannelInfo[i].medianValue = 0;
                    }


                    // The mean kinetic temperature function is chosen by the unit string. Any unit
                    // other than Celsius or Fahrenheit stores NaN, which the report prints as a
                    // non-number.
                    if (dev.myChannelInfo[i].channelUnit == "Celsius")
                    {
                        dev.myChannelInfo[i].mktValue = mFunction.GetMKTinC(dev.myChannelInfo[i].channelData);
                    }
                    else if (dev.myChannelInfo[i].channelUnit == "Fahrenheit")
                    {
                        dev.myChannelInfo[i].mktValue = mFunction.GetMKTinF(dev.myChannelInfo[i].channelData);
                    }
                    else
                    {
                        dev.myChannelInfo[i].mktValue = Double.NaN;
                    }

                    // The standard deviation is stored as text rounded to two decimals, unlike the
                    // other statistics, which stay numeric.
                    dev.myChannelInfo[i].standartDeviation = Math.Round(mFunction.StandardDeviation(dev.myChannelInfo[i].channelData), 2).ToString();
                }
            }

            // Only a missing logger name is filled in from deviceType through
            // mFunction.CheckLoggerName. A name read from the file is kept.
            if (dev.loggerName == null)
            {
                dev.loggerName = mFunction.CheckLoggerName(dev.deviceType);
            }


            // Drawer wiring runs only after the data passed the checks above. The toggle ties the
            // toolbar's navigation icon to the drawer's open and close state, and SyncState sets
            // the icon to match the current state.
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarGraph);
            SetSupportActionBar(toolbar);
            navigationView = FindViewById<NavigationView>(Resource.Id.navigationView);
            navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
            ActionBarDrawerToggle actionBarDrawerToggle = new ActionBarDrawerToggle(this, drawerLayout, toolbar, Resource.String.open, Resource.String.close);
            drawerLayout.SetDrawerListener(actionBarDrawerToggle);
            actionBarDrawerToggle.SyncState();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // OnStart still runs after OnCreate returned early on empty data. This check keeps the
            // graph fragment from being built in that case; otherwise the activity opens on the
            // graph page.
            if (dev.myChannelInfo != null && dev.myChannelInfo[0].channelData.Count > 0)
            {
                DisplayFragment(Resource.Id.nav_graph);
            }
            else
            {
                ShowDialog("Empty data");
            }
        }

        /// <summary>
        /// The chosen menu item id goes to DisplayFragment, and then the drawer closes so the new
        /// page is visible.
        /// </summary>
        private void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            DisplayFragment(e.MenuItem.ItemId);
            drawerLayout.CloseDrawers();
        }

        /// <summary>
        /// Swaps the given fragment into the frameLayout container and commits the transaction. The
        /// IsVisible test returns early when that fragment is already on screen.
        /// </summary>
        private void ReplaceFragment(Android.Support.V4.App.Fragment fragment)
        {
            if (fragment.IsVisible)
            {
                return;
            }
            Android.Support.V4.App.FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.frameLayout, fragment);
            fragmentTransaction.Commit();
        }

        /// <summary>
        /// Does the same replace as the overload above, but first attaches a fresh Bundle as the
        /// fragment's Arguments.
        /// </summary>
        private void ReplaceFragment(Android.Support.V4.App.Fragment fragment, USBDevice agrDev)
        {
            if (fragment.IsVisible)
            {
                return;
            }
            var bundle = new Bundle();
            fragment.Arguments = bundle;

            Android.Support.V4.App.FragmentTransaction fragmentTransaction = SupportFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.frameLayout, fragment);
            fragmentTransaction.Commit();
        }

        /// <summary>
        /// Maps a drawer item id to an action, and ids not listed fall through to default and do
        /// nothing. Graph, summary, view data and configuration replace the content fragment and
        /// set the toolbar title. Send data and report open email choosers, and back leaves the
        /// activity.
        /// </summary>
        public void DisplayFragment(int viewID)
        {
            Android.Support.V4.App.Fragment fragment = null;

            switch (viewID)
            {
                default: break;
                case Resource.Id.nav_graph:
                    fragment = new Fragments.FragmentTemp_Graph(dev);
                    ReplaceFragment(fragment);
                    this.SupportActionBar.Title = "Graph";
                    break;
                case Resource.Id.nav_summary:
                    fragment = new FragmentSummary(dev);
                    ReplaceFragment(fragment, dev);
                    this.SupportActionBar.Title = "Summary";
                    break;
                case Resource.Id.nav_sendData:
                    string mail = Application.Context.GetSharedPreferences("Zalrorex", FileCreationMode.Private)
                        .GetString("ReceiverEmail", "");
                    Android.Net.Uri path = Android.Net.Uri.FromFile(new Java.IO.File(mFunction.filePath));
                    Intent emailIntent = new Intent(Intent.ActionSend);
                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] { mail, "" });
                    emailIntent.PutExtra(Intent.ExtraSubject, "Zalrorex data Logger");
                    emailIntent.PutExtra(Intent.ExtraText, "This is auto message created by Zalrorex Android App");
                    emailIntent.PutExtra(Intent.ExtraStream, path);
                    emailIntent.SetType("message/rfc822");
                    StartActivity(Intent.CreateChooser(emailIntent, "Send data via:"));
                    break;
                case Resource.Id.nav_viewData:
                    fragment = new FrmShowData(dev);
                    ReplaceFragment(fragment);
                    this.SupportActionBar.Title = "View Data";
                    break;
                case Resource.Id.nav_receiverEmail:
                    fragment = new FragmentConfiguration();
                    ReplaceFragment(fragment);
                    this.SupportActionBar.Title = "Configuration";
                    break;
                // The result is set to Canceled here and again inside OnBackPressed.
                case Resource.Id.nav_back:
                    SetResult(Result.Canceled);
                    OnBackPressed();
                    break;
                case Resource.Id.nav_report:
                    // The report folder sits under the external storage root and is created if
                    // missing. DoInBackground reads graph.png from this same folder.
                    string sdCardPath = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory,
                        "Zalrorex/Report").ToString();
                    if (!Directory.Exists(sdCardPath))
                    {
                        Directory.CreateDirectory(sdCardPath);
                    }
                    // The graph image is taken from the drawing cache of the static plot view on
                    // FragmentTemp_Graph, so that view must exist when the report is chosen. The
                    // PNG is written synchronously before the task starts, because DoInBackground
                    // embeds it in the PDF.
                    FragmentTemp_Graph.plotViewModel.DrawingCacheEnabled = true;
                    FragmentTemp_Graph.plotViewModel.BuildDrawingCache(true);
                    ExportBitmapAsPNG(FragmentTemp_Graph.plotViewModel.GetDrawingCache(true), sdCardPath);
                    FragmentTemp_Graph.plotViewModel.DestroyDrawingCache();

                    // The task is handed the same dev record and this activity, which it uses for
                    // the progress dialog and to start the chooser.
                    createPdfFile = new CreattingPDFFile(dev, this);
                    createPdfFile.Execute();
                    break;
            }
        }

        /// <summary>
        /// Writes the bitmap as graph.png in the given folder and replaces any earlier file, since
        /// FileMode.Create truncates. PNG is lossless, so the quality value of 100 does not change
        /// the output.
        /// </summary>
        private void ExportBitmapAsPNG(Android.Graphics.Bitmap bitmap, string sdCardPath)
        {
            using (FileStream fileStream = new FileStream(Path.Combine(sdCardPath, "graph.png"), FileMode.Create))
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, fileStream);
                fileStream.Close();
            }
        }


        public override void OnBackPressed()
        {
            base.OnBackPressed();
            SetResult(Result.Canceled);
        }

        /// <summary>
        /// Shows the error dialog. Its OK button finishes the activity, while back or a tap outside
        /// only closes the dialog because it is cancelable.
        /// </summary>
        private void ShowDialog(string message)
        {
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Error")
                .SetMessage(message)
                .SetNegativeButton("OK", (a, b) => { Finish(); })
                .SetCancelable(true)
                .Show();
        }

        /// <summary>
        /// Lets a .hidmpl file bring back only what mFunction.WriteObject writes: the device, its
        /// channels and their readings. Any other type stops the read with a SerializationException.
        /// </summary>
        private class DataFileBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Resolves the name with Type.GetType and accepts exactly the four listed types by
            /// equality, so subclasses are refused. A name that does not resolve gives null, which
            /// matches none of them and also throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == typeof(USBDevice) || type == typeof(channelInfo) || type == typeof(System.Collections.Generic.List<channelInfo>) || type == typeof(System.Collections.Generic.List<double>))
                {
                    return type;
                }
                throw new System.Runtime.Serialization.SerializationException("Not a type of a data file: " + typeName);
            }
        }

        /// <summary>
        /// Runs the report in three steps. OnPreExecute on the UI thread shows a progress dialog,
        /// DoInBackground on a worker thread writes the PDF and sets pathPdf, and OnPostExecute
        /// back on the UI thread dismisses the dialog and opens an email chooser with the PDF.
        /// OnPostExecute runs only after DoInBackground returns, so pathPdf is set by the time it
        /// is read.
        /// </summary>
        private class CreattingPDFFile : AsyncTask
        {
            private USBDevice dev;
            private Activity activity;
            private ProgressDialog pd;

            /// <summary>
            /// Stays empty until DoInBackground stores the full path of the report it writes.
            /// </summary>
            public string pathPdf = "";

            public CreattingPDFFile(USBDevice dev, Activity activ)
            {
                this.dev = dev;
                this.activity = activ;
            }

            protected override void OnPreExecute()
            {
                base.OnPreExecute();

                pd = new ProgressDialog(activity);
                pd.SetMessage("Creatting PDF file....");
                pd.SetCanceledOnTouchOutside(false);

                // Dismissing the dialog in any way, including with the back key, cancels the task
                // with interruption. The dialog cannot be dismissed by touching outside it.
                pd.SetOnDismissListener(new OnDismissListener(() => { Cancel(true); }));

                pd.Show();
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);

                // This dismiss fires the listener above, whose Cancel call finds the task already
                // finished and has no effect.
                pd.Dismiss();
                string mail = Application.Context.GetSharedPreferences("Zalrorex", FileCreationMode.Private)
                    .GetString("ReceiverEmail", "");

                Android.Net.Uri path = Android.Net.Uri.FromFile(new Java.IO.File(pathPdf));
                Intent emailIntent = new Intent(Intent.ActionSend);
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { mail, "" });
                emailIntent.PutExtra(Intent.ExtraSubject, "Zalrorex Report Data");
                emailIntent.PutExtra(Intent.ExtraText, "This is Report Summary created by Zalrorex Android App");
                emailIntent.PutExtra(Intent.ExtraStream, path);
                emailIntent.SetType("message/rfc822");
                activity.StartActivity(Intent.CreateChooser(emailIntent, "Send file via:"));
            }

            /// <summary>
            /// Runs on the UI thread instead of OnPostExecute when the task was cancelled. The
            /// dialog is dismissed only if it is still showing, because the dismiss path has
            /// already closed it when that path caused the cancel.
            /// </summary>
            protected override void OnCancelled()
            {
                if (pd != null && pd.IsShowing)
                {
                    pd.Dismiss();
                }

                base.OnCancelled();
            }

            /// <summary>
            /// Builds the report in the order the pages appear. Page one holds a title and the
            /// saved graph, page two a logger summary table and a statistics table, and page three
            /// one row per reading.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                string sdCardPath =
                    new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "Zalrorex/Report").ToString();
                if (!Directory.Exists(sdCardPath))
                {
                    Directory.CreateDirectory(sdCardPath);
                }

                // The report always uses this fixed name. An earlier report is deleted first, so
                // each run writes a fresh file.
                pathPdf = Path.Combine(sdCardPath, "myReportSum.pdf");
                if (File.Exists(pathPdf))
                {
                    File.Delete(pathPdf);
                }

                FileStream fileStream = new FileStream(pathPdf, FileMode.Create);
                Font font = new Font(Font.HELVETICA, 10, Font.NORMAL, iTextSharp.text.BaseColor.Black);
                Font headFont = new Font(Font.HELVETICA, 15, Font.BOLDITALIC, iTextSharp.text.BaseColor.Blue);

                // Sets A4 pages with margins of 30 (left), 10 (right), 20 (top) and 20 (bottom)
                // points. GetInstance binds the writer to the stream before Open, so added
                // elements are written to the file.
                Document document = new Document(PageSize.A4, 30f, 10, 20, 20);
                PdfWriter writer = PdfWriter.GetInstance(document, fileStream);
                document.Open();

                Paragraph title = new Paragraph("Maxthermal 2 Data Logger", headFont);
                title.Alignment = Element.ALIGN_CENTER;
                document.Add(title);

                // Reads the graph.png that ExportBitmapAsPNG wrote before this task started.
                Image image = Image.GetInstance(sdCardPath + "/graph.png");
                // ScaleToFit keeps the aspect ratio and only shrinks the image to fit within 1200
                // by 700 points.
                image.ScaleToFit(1200, 700);
                image.SpacingBefore = 10f;
                image.Alignment = Element.ALIGN_CENTER;
                document.Add(image);


                document.NewPage();

                Paragraph sumTitle = new Paragraph("SUMMARY", headFont);
                sumTitle.Alignment = Element.ALIGN_CENTER;
                document.Add(sumTitle);

                // This two-column table fills cells left to right. Headings with Colspan 2 take a
                // whole row and the other cells pair up, so each group adds an even number of
                // half-width cells to keep rows aligned.
                PdfPTable pdfPTableInfo = new PdfPTable(2);
                PdfPCell pdfPCellInfo = new PdfPCell(new Phrase("Logger information:", headFont));
                pdfPCellInfo.FixedHeight = 30;
                pdfPCellInfo.Border = 0;
                pdfPCellInfo.Colspan = 2;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                pdfPCellInfo = new PdfPCell(new Phrase("Logger type:" + dev.loggerName, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Padding = 3;
                pdfPCellInfo.Border = 0;
                pdfPCellInfo.Colspan = 2;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Description: " + dev.description, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Serial: " + dev.serialNumber, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Firmware: " + dev.firmwareString, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                // The usage mode "The End" is printed as "Single use", and every other mode is
                // printed as stored.
                if (dev.UsageMode == "The End")
                {
                    pdfPCellInfo = new PdfPCell(new Phrase("Config mode: Single use", font));
                }
                else
                {
                    pdfPCellInfo = new PdfPCell(new Phrase("Config mode: " + dev.UsageMode, font));
                }

                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                pdfPCellInfo = new PdfPCell(new Phrase("Setting information:", headFont));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.FixedHeight = 30;
                pdfPCellInfo.Border = 0;
                pdfPCellInfo.Colspan = 2;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                pdfPCellInfo = new PdfPCell(new Phrase("Unit: " + dev.myChannelInfo[0].channelUnit, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);
                pdfPCellInfo = new PdfPCell(new Phrase("Run mode: " + dev.runMode, font));
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                pdfPCellInfo = new PdfPCell(new Phrase("Setting time: " + dev.settingTime.ToString(), font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                pdfPCellInfo = new PdfPCell(new Phrase("Start delay: " + dev.startDelay.ToString() + " minute", font));
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                // Each auto-start branch adds exactly two cells, using a blank filler when there
                // is no start time, so the next heading starts on a new row.
                if (dev.versionHasAutoStart)
                {
                    if (dev.autoStart)
                    {
                        pdfPCellInfo = new PdfPCell(new Phrase("Auto start: Yes", font));
                        pdfPCellInfo.FixedHeight = 20;
                        pdfPCellInfo.Border = 0;
                        pdfPTableInfo.AddCell(pdfPCellInfo);

                        pdfPCellInfo = new PdfPCell(new Phrase("Start at: " + dev.startAt.ToString(), font));
                        pdfPCellInfo.Border = 0;
                        pdfPTableInfo.AddCell(pdfPCellInfo);
                    }
                    else
                    {
                        pdfPCellInfo = new PdfPCell(new Phrase("Auto start: No", font));
                        pdfPCellInfo.FixedHeight = 20;
                        pdfPCellInfo.Border = 0;
                        pdfPTableInfo.AddCell(pdfPCellInfo);

                        pdfPCellInfo = new PdfPCell(new Phrase(" ", font));
                        pdfPCellInfo.Border = 0;
                        pdfPTableInfo.AddCell(pdfPCellInfo);
                    }
                }
                else
                {
                    pdfPCellInfo = new PdfPCell(new Phrase("Auto start: Unsupported", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableInfo.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase(" ", font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableInfo.AddCell(pdfPCellInfo);
                }

                pdfPCellInfo = new PdfPCell(new Phrase("Measurement:", headFont));
                pdfPCellInfo.FixedHeight = 30;
                pdfPCellInfo.Border = 0;
                pdfPCellInfo.Colspan = 2;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                // The interval is printed from its split hour, minute and second parts rather than
                // from dev.interval.
                pdfPCellInfo = new PdfPCell(new Phrase("Sample interval: " + dev.intervalHour.ToString() + "h" + dev.intervalMin.ToString() + "m" + dev.intervalSec.ToString() + "s", font));
                pdfPCellInfo.Border = 0;

                pdfPCellInfo.FixedHeight = 20;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Duration: " + (dev.durationDay.ToString() + " days " + dev.durationHour.ToString() + " hours"), font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Start time: " + dev.startTime.ToString(), font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                pdfPCellInfo = new PdfPCell(new Phrase("Stop time: " + dev.stopTime.ToString(), font));
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);

                // Uses a custom TimeSpan format with escaped letters. For example, 1 day, 2 h, 3
                // min and 4 s print as "1d.2h:3m:4s".
                string runTime = "Elapsed time: " + dev.timeRun.ToString(@"d\d\.h\h\:m\m\:s\s", CultureInfo.InvariantCulture);
                string numberOfData = "Number of Data: " + dev.myChannelInfo[0].channelData.Count.ToString();


                pdfPCellInfo = new PdfPCell(new Phrase(runTime, font));
                pdfPCellInfo.FixedHeight = 20;
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);
                pdfPCellInfo = new PdfPCell(new Phrase(numberOfData, font));
                pdfPCellInfo.Border = 0;
                pdfPTableInfo.AddCell(pdfPCellInfo);


                // CompleteRow pads an unfinished last row with default cells so that it is drawn.
                pdfPTableInfo.CompleteRow();
                pdfPTableInfo.CompleteRow();

                document.Add(pdfPTableInfo);


                // The statistics table has three columns (label, channel 0, channel 1) when there
                // are two or more channels, and two columns otherwise. Only the first two channels
                // are listed, and the first row is a blank corner cell followed by the channel
                // headings.
                PdfPTable pdfPTableNum;
                if (dev.myChannelInfo.Count > 1)
                {
                    pdfPTableNum = new PdfPTable(3);
                    pdfPCellInfo = new PdfPCell(new Phrase("", headFont));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo.FixedHeight = 30;
                    pdfPCellInfo = new PdfPCell(new Phrase("Ambient Temp", headFont));
                    pdfPCellInfo.FixedHeight = 30;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Probe Temp", headFont));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Total time alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    // TimeSpan.ToString gives [d.]hh:mm:ss, so 300 seconds print as 00:05:00.
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesAlarm.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].timesAlarm.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo = new PdfPCell(new Phrase("Total time low alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesLowAlarm.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].timesLowAlarm.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo = new PdfPCell(new Phrase("Total time high alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesHighAlarm.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].timesHighAlarm.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Highest temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].highestValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].highestValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo = new PdfPCell(new Phrase("Lowest temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].lowestValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].lowestValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo = new PdfPCell(new Phrase("Median temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].medianValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].medianValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Average temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].averageValue.ToString(), font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].averageValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Mean kenetic temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    // For a channel whose unit is neither Celsius nor Fahrenheit this prints NaN,
                    // as set in OnCreate.
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].mktValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[1].mktValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                }
                else
                {
                    pdfPTableNum = new PdfPTable(2);
                    pdfPCellInfo = new PdfPCell(new Phrase("", headFont));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Ambient Temp", headFont));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Total time alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);


                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesAlarm.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Total time low alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesLowAlarm.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Total time high alarm", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].timesHighAlarm.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Highest temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].highestValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Lowest temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].lowestValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Median temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].medianValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Average temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].averageValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);

                    pdfPCellInfo = new PdfPCell(new Phrase("Mean kenetic temperature", font));
                    pdfPCellInfo.FixedHeight = 20;
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                    pdfPCellInfo = new PdfPCell(new Phrase(dev.myChannelInfo[0].mktValue.ToString(), font));
                    pdfPCellInfo.Border = 0;
                    pdfPTableNum.AddCell(pdfPCellInfo);
                }

                // Pads any unfinished last row before the table is added to the document.
                pdfPTableNum.CompleteRow();

                document.Add(pdfPTableNum);

                document.NewPage();

                PdfPTable table;


                // The per-reading table gets a fourth column only when a second channel exists.
                if (dev.myChannelInfo.Count > 1)
                {
                    table = new PdfPTable(4);
                }
                else
                {
                    table = new PdfPTable(3);
                }

                table.AddCell("Position");
                table.AddCell("Time");
                table.AddCell("Ambient Temp(°" + dev.unit + ")");
                if (dev.myChannelInfo.Count > 1)
                {
                    // The second channel's heading is humidity for three device types and probe
                    // temperature, with the unit letter, for the others.
                    if (dev.deviceType == "PEXO-53rh" || dev.deviceType == "PEXO-20" || dev.deviceType == "PEXO-47")
                    {
                        table.AddCell("Humidity(%)");
                    }
                    else
                    {
                        table.AddCell("Probe(°" + dev.unit + ")");
                    }
                }

                // Marks the table as still being built while its rows are added.
                table.ElementComplete = false;


                if (dev.myChannelInfo.Count > 1)
                {
                    // Adds one row per channel-0 reading, numbered from 1. Row i's time is
                    // startofGraph + i × interval, so a start of 11:56:00 with a 60 s interval
                    // gives 11:58:00 on row 3. Channel 1 is read with the same index and so needs
                    // at least as many readings.
                    for (int i = 0; i < dev.myChannelInfo[0].channelData.Count; i++)
                    {
                        PdfPCell pdfPCell = new PdfPCell(new Phrase((i + 1).ToString()));
                        table.AddCell(pdfPCell);
                        table.AddCell((dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds)).ToString());
                        table.AddCell(dev.myChannelInfo[0].channelData[i].ToString());
                        table.AddCell(dev.myChannelInfo[1].channelData[i].ToString());
                    }
                }
                else
                {
                    for (int i = 0; i < dev.myChannelInfo[0].channelData.Count; i++)
                    {
                        PdfPCell pdfPCell = new PdfPCell(new Phrase((i + 1).ToString()));
                        table.AddCell(pdfPCell);
                        table.AddCell((dev.startofGraph.AddSeconds(i * dev.interval.TotalSeconds)).ToString());
                        table.AddCell(dev.myChannelInfo[0].channelData[i].ToString());
                    }
                }

                if (dev.myChannelInfo.Count > 1)
                {
                    // These are relative widths. 10:30:20:20 gives the position column 1/8 of the
                    // width and the time column 3/8, and 20:30:20 gives 2/7, 3/7 and 2/7.
                    int[] widths = new int[] { 10, 30, 20, 20 };
                    table.SetWidths(widths);
                }
                else
                {
                    int[] widths = new int[] { 20, 30, 20 };
                    table.SetWidths(widths);
                }


                // The file is a complete PDF only after document.Close writes its ending. The
                // writer and the stream are closed after it, and the returned value is not read by
                // OnPostExecute.
                document.Add(table);
                document.Close();
                writer.Close();
                fileStream.Close();

                return true;
            }

            /// <summary>
            /// Adapts a C# Action to Android's dismiss-listener interface. Deriving from
            /// Java.Lang.Object lets the Android dialog hold and call it.
            /// </summary>
            private sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
            {
                private readonly Action action;

                public OnDismissListener(Action action)
                {
                    this.action = action;
                }

                public void OnDismiss(IDialogInterface dialog)
                {
                    action();
                }
            }
        }

    }
}
