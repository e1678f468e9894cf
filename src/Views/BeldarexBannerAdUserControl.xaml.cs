/*
 * Shows a banner ad image received from the BeldarexConnect singleton and opens the ad's click
 * address in the web browser when the image is tapped. The completion handler replaces both the
 * image and the tap action, and the tap handler runs whichever action was stored last.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Beldarex.Models;
using System.ComponentModel;
using System.Windows.Resources;


namespace Beldarex.Views
{
    public partial class BeldarexBannerAdUserControl : UserControl
    {
        /// <summary>
        /// Null until a banner with image data arrives, so taps before then do nothing.
        /// </summary>
        Action bannerClicked;

        public BeldarexBannerAdUserControl()
        {
            InitializeComponent();
            // Keeps the design surface from touching the BeldarexConnect singleton. Subscribed only
            // while the control is on screen, so a control that was left no longer updates.
            if (!DesignerProperties.IsInDesignTool)
            {
                Loaded += (s, e) => BeldarexConnect.Instance.BeldarexBannerAdRequestCompleted += OnBeldarexBannerAdRequestCompleted;
                Unloaded += (s, e) => BeldarexConnect.Instance.BeldarexBannerAdRequestCompleted -= OnBeldarexBannerAdRequestCompleted;
            }
        }

        /// <summary>
        /// Failed events, and successful ones without image data, leave the current image and tap
        /// action unchanged.
        /// </summary>
        void OnBeldarexBannerAdRequestCompleted(object sender, BeldarexEventArgs<BeldarexBannerAdModel> e)
        {
            if (e.Succeeded && e.Model.ImageData != null)
            {
                this.BannerAdImage.Source = BytesToImage(e.Model.ImageData);

                // The lambda captures e, so a tap opens the ClickURL of the banner whose image is
                // showing.
                bannerClicked = new Action(() =>
                {
                    BeldarexConnect.Instance.LaunchWebBrowserTask(e.Model.ClickURL);
                });
            }
        }

        /// <summary>
        /// Returns null for null input. The MemoryStream wraps the whole array.
        /// </summary>
        private static BitmapImage BytesToImage(byte[] imageBytes)
        {
            if (imageBytes != null)
            {
                using (Stream imageStream = new MemoryStream(imageBytes, 0, imageBytes.Length))
                {
                    BitmapImage tempImage = new BitmapImage();
                    tempImage.SetSource(imageStream);

                    return tempImage;
                }
            }
            
            return null;
        }

        private void BannerAdImage_Tap(object sender, GestureEventArgs e)
        {
            if (this.bannerClicked != null)
            {
                this.bannerClicked();
            }
        }
    }
}
