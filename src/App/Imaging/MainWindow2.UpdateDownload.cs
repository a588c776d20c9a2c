/*
 * Drives the self-update flow. It parses the downloaded appcast feed, compares the advertised
 * version with the running assembly, downloads the setup file, checks its SHA-1 hash and launches
 * it. DownloadAppcastDataCompleted must run first, because it fills setupUrl and expectedHash,
 * which StartSetupDownload and DownloadSetupFileCompleted then read. StartSetupDownload creates
 * setupWindow, and both download callbacks write to it. Helpers for the busy overlay, tier setup
 * and strip rendering complete the partial class.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Interop;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using System.Net;
using System.Xml;
using System.Security.Cryptography;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        private void DownloadAppcastDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // Parsing goes ahead only when the download finished without cancellation or error
                // and returned data. Otherwise the error box is shown, but only when showMessages
                // is set.
                if ((!e.Cancelled && !((e.Error != null)) && !((e.Result == null))))
                {
                    Encoding enc = Encoding.UTF8;
                    string appcastXml = enc.GetString(e.Result);
                    DrawingHelper.LogMessage("\nRSS Result: \n");
                    DrawingHelper.LogMessage(appcastXml);
                    DrawingHelper.LogMessage("\n");

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities named in the feed are not
                    // fetched while loading.
                    xmlDoc.XmlResolver = null;

                    xmlDoc.LoadXml(appcastXml);
                    string xPath = PackedStringReader.ReadString(9359);

                    // If the XPath matches nothing, itemVersionNode is null and the next call
                    // throws. The catch below only logs it, so the user sees no message.
                    XmlNode itemVersionNode = xmlDoc.SelectSingleNode(xPath);

                    var latestVersionEnclosureNode = itemVersionNode.SelectSingleNode("enclosure");

                    string latestVersion = latestVersionEnclosureNode.Attributes["sparkle:version"].InnerText;
                    DrawingHelper.LogMessage(PackedStringReader.ReadString(9442) + latestVersion);

                    // These fields outlive this handler: StartSetupDownload downloads from
                    // setupUrl, and DownloadSetupFileCompleted compares against expectedHash.
                    setupUrl = latestVersionEnclosureNode.Attributes["url"].InnerText;

                    expectedHash = latestVersionEnclosureNode.Attributes[PackedStringReader.ReadString(9480)].InnerText;

                    XmlNode criticalUpdateTag = itemVersionNode.SelectSingleNode(PackedStringReader.ReadString(9493));
                    // Stays null when the element is missing or has no child, so
                    // UpdateAvailableWindow can receive null here.
                    string criticalUpdateBool = null;

                    if ((criticalUpdateTag != null))
                    {
                        if ((criticalUpdateTag.FirstChild != null))
                        {
                            criticalUpdateBool = criticalUpdateTag.FirstChild.InnerText;
                        }
                    }

                    System.Version newVersionNumber = new System.Version(latestVersion);
                    System.Version thisVersionNumber = Assembly.GetExecutingAssembly().GetName().Version;

                    // The update dialog opens only when the running version is strictly older than
                    // the feed's.
                    if ((thisVersionNumber.CompareTo(newVersionNumber) < 0))
                    {
                        DrawingHelper.LogMessage("New Version IS Less");
                        UpdateAvailableWindow updateWindow = new UpdateAvailableWindow(latestVersion, thisVersionNumber.ToString(), criticalUpdateBool);
                        updateWindow.Owner = this;
                        updateWindow.ShowDialog();
                    }
                    else
                    {
                        if ((thisVersionNumber.CompareTo(newVersionNumber) == 0))
                        {
                            DrawingHelper.LogMessage("New Version IS EQUAL");
                            if ((showMessages))
                            {
                                string noNewVersionCaption = "No Update Found";
                                string noNewVersionMessage = string.Concat(PackedStringReader.ReadString(7485), thisVersionNumber.ToString(), PackedStringReader.ReadString(9751));
                                MessageBox.Show(noNewVersionMessage, noNewVersionCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            if ((showMessages))
                            {
                                string noNewVersionCaption = "No Update Found";
                                string noNewVersionMessage = string.Concat(PackedStringReader.ReadString(7485), thisVersionNumber.ToString(), PackedStringReader.ReadString(9901), latestVersion);
                                MessageBox.Show(noNewVersionMessage, noNewVersionCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }
                }
                else
                {

                    //error with downloading Appcat XML file
                    if (showMessages)
                    {
                        string errorCaption = "Error Checking Appcat";
                        string errorMessage = "Please make sure you are connected to the internet and running the lastest version";
                        MessageBox.Show(errorMessage, errorCaption, MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }

            }
            catch (Exception ex)
            {
                DrawingHelper.LogMessage("##########EXCEPTION##########");
                DrawingHelper.LogMessage(ex.ToString());

            }

        }

        public void StartSetupDownload()
        {
            try
            {
                // WebClient raises these events through the captured synchronization context. When
                // called on the UI thread, they are handled during the ShowDialog loop below,
                // after setupWindow has been assigned.
                WebClient wc = new WebClient();
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadSetupFileCompleted);
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadSetupProgressCallback);

                string fileName = GetSetupFilePath();

                Uri uri = new Uri(setupUrl);
                // The download starts before the window exists, so the dialog's modal loop is what
                // services the progress and completion events.
                wc.DownloadFileAsync(uri, fileName);

                setupWindow = new UpdateDownloadWindow();
                setupWindow.Owner = this;

                bool? temp = setupWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                DrawingHelper.LogMessage("##########EXCEPTION##########");
                DrawingHelper.LogMessage(ex.ToString());
            }
        }

        private void DownloadSetupProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Divides by 1024 until the value drops below 1024 or GB is reached. For example,
            // 1,572,864 bytes becomes 1536 KB, then 1.5 MB. The value is printed with default
            // double formatting, with no rounding.
            string[] suffix = { "Bytes", "KB", "MB", "GB" };

            double receivedSize = e.BytesReceived;

            int i = 0;
            while ((receivedSize >= 1024) && (i + 1 < suffix.Length))
            {
                i++;
                receivedSize = receivedSize / 1024;
            }

            string formattedFileSize = String.Format("{0} {1}", receivedSize, suffix[i]);

            setupWindow.StatusLabel.Content = String.Concat(PackedStringReader.ReadString(10348), formattedFileSize, PackedStringReader.ReadString(10393));

        }

        private void DownloadSetupFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            bool success = false;
            try
            {
                // Hashing runs only for a download that finished without error or cancellation.
                // Every other path leaves success false, and the label then shows the error text.
                if ((!((e.Error != null)) && !((e.Cancelled == true))))
                {
                    string fileName = GetSetupFilePath();

                    string SHA1result = null;
                    //check SHA1
                    using (FileStream fs = System.IO.File.OpenRead(fileName))
                    {
                        SHA1Managed sha1 = new SHA1Managed();
                        byte[] hash = sha1.ComputeHash(fs);
                        // BitConverter yields dash-separated uppercase pairs. Removing the dashes
                        // and lowercasing gives 40 lowercase hex characters.
                        SHA1result = BitConverter
                            .ToString(hash)
                            .Replace("-", String.Empty);
                        SHA1result = SHA1result.ToLower();
                        DrawingHelper.LogMessage("Downloaded file MD5 hash: " + SHA1result);

                    }

                    // String.Equals is ordinal and case-sensitive, so the feed's hash attribute
                    // must be lowercase hex to match. A null expectedHash never matches.
                    if ((String.Equals(expectedHash, SHA1result)))
                    {
                        // The install button is enabled only after the hash matches, which gates
                        // RunSetupAndExit behind verification.
                        setupWindow.InstallButton.IsEnabled = true;
                        setupWindow.StatusLabel.Content = "Download Complete";
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }

                }
                else
                {
                    success = false;
                }

            }
            catch (Exception ex)
            {
                success = false;
                DrawingHelper.LogMessage("##########EXCEPTION##########");
                DrawingHelper.LogMessage(ex.ToString());

            }
            if ((success == false))
            {
                setupWindow.StatusLabel.Content = "Error downloading Setup File";
            }
        }

        public void RunSetupAndExit()
        {
            string installerPath = GetSetupFilePath();

            // Starts the file at the same fixed path the download wrote to. The application shuts
            // down immediately afterwards, without waiting for the installer.
            Process.Start(installerPath);
            System.Windows.Application.Current.Shutdown();
        }

        private string GetSetupFilePath()
        {
            // Every download goes to one fixed file name in the roaming application-data folder,
            // so each new download overwrites the last.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(folder, "Setup.exe");
        }

        public void DoNothing()
        {

        }

        private string GetAppcastUrl()
        {
            if ((appcastUrl != null))
            {
                // Only the last path segment of appcastUrl is returned, not the whole address.
                return Path.GetFileName(this.appcastUrl);
            }

            return "No Project Loaded";
        }

        private void ShowVersionInfo()
        {
            // The extra text is appended only while the collage reports a drag in progress.
            MessageBox.Show(this, string.Concat(PackedStringReader.ReadString(10725), GetAppcastUrl(), collage.IsDragging ? PackedStringReader.ReadString(10754) : ""));
        }

        private void myDrawingView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawingHelper.LogMessage(string.Format(" New Parent Size {0}", DrawingHelper.NextRandom()));
        }

        public void ShowStatusMessage(string helpMessage)
        {
            // Unlike ShowStatusAndCheck, this sets allowClose to true and starts no background
            // work. It only shows the overlay and disables the content grid.
            allowClose = true;

            progressBar.Visibility = System.Windows.Visibility.Visible;

            if ((helpMessage != null))
            {
                progressLabel.Content = helpMessage;
                progressLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                progressLabel.Visibility = System.Windows.Visibility.Hidden;
            }

            contentGrid.IsEnabled = false;

        }

        public void ShowStatusAndCheck(string helpMessage)
        {
            // allowClose is cleared before the worker starts, so it stays false until
            // OnWorkerCompleted runs.
            allowClose = false;

            contentGrid.IsEnabled = false;

            progressBar.Visibility = System.Windows.Visibility.Visible;

            if ((helpMessage != null))
            {
                progressLabel.Content = helpMessage;
                progressLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                progressLabel.Visibility = System.Windows.Visibility.Hidden;
            }

            BackgroundWorker worker = new BackgroundWorker();
            // The work delegate comes from the shared DelegateCache instance. Completion returns
            // to this window through OnWorkerCompleted.
            worker.DoWork += DelegateCache.Instance.OnDoWork;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);
            worker.RunWorkerAsync();
        }

        public void HandleSetupRequest(PriceTier tier)
        {
            // The tier is added only when missing, so repeated requests do not duplicate it. The
            // format list is then reloaded to show the result.
            PriceTier.AddCustomTierIfMissing(tier);
            ReloadFormatList();
        }

        private RenderTargetBitmap RenderVisualToBitmap(long actuWidth, long actuHeight, long stripTop, long stripHeight, BackgroundWorker myBackgroundWorker, double progressStart, double progressRange)
        {
            long clampedHeight = stripHeight;

            // This clamps the last strip to the page. For example, with actuHeight 2500, stripTop
            // 2000 and stripHeight 1000, clampedHeight becomes 500.
            if ((stripTop + stripHeight > actuHeight))
            {
                clampedHeight = actuHeight - stripTop;
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            // The negative offset shifts the page up, so row stripTop lands at y = 0 in the strip
            // bitmap.
            drawingVisual.Offset = new Vector(0, -stripTop);

            collage.RenderPage(drawingVisual, actuWidth, actuHeight, stripTop, clampedHeight, false, myBackgroundWorker, progressStart, progressRange);

            // At 96 DPI, one device-independent unit maps to one pixel, so the bitmap is actuWidth
            // by clampedHeight pixels. The long values are narrowed to int here.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)actuWidth, (int)clampedHeight, 96, 96, PixelFormats.Pbgra32);

            rtb.Render(drawingVisual);

            return rtb;
        }
    }
}
