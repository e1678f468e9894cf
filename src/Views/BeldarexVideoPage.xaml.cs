/*
 * Plays the video ad whose offer id arrives in the page query string, counts down the remaining
 * seconds on screen, and reports completion to BeldarexConnect when playback ends. At the end,
 * SwapVideoView switches from the video grid to a completion grid showing the offer's icon,
 * amount, name, currency and up to two custom link buttons. Replay switches back. OnNavigatingFrom
 * intercepts back navigation to warn that quitting early forfeits the reward. When the app leaves
 * for an external task, it saves the playback position in page State so that OnNavigatedTo and
 * MediaOpened can resume there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Beldarex.Models;

namespace Beldarex.Views
{
    public partial class BeldarexVideoPage : PhoneApplicationPage
    {
        /// <summary>
        /// Video length in whole seconds, truncated from the natural duration; it is the
        /// countdown's starting value and stays zero until MediaOpened fires.
        /// </summary>
        private int timeLength;
        private string offerID;
        /// <summary>
        /// Position read back from page State on return; applied and cleared in
        /// VideoView_MediaOpened.
        /// </summary>
        private TimeSpan? VideoInterruptedPosition { get; set; }

        private DispatcherTimer timer;
        /// <summary>
        /// Set once playback reaches its end; from then on, back navigation no longer asks the user
        /// to confirm quitting.
        /// </summary>
        private bool videoFinished;
        /// <summary>
        /// Set just before the GoBack in MediaFailedToPlay, so that navigation skips the
        /// quit-confirmation logic in OnNavigatingFrom.
        /// </summary>
        private bool videoFailed;
        /// <summary>
        /// Keeps a second Click handler from being added to the custom buttons each time the
        /// completion grid is shown again after a replay.
        /// </summary>
        private bool customButtonsInitialized;

        public BeldarexVideoPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The key is written in OnNavigatingFrom when the app leaves for an external task; it
            // is removed after reading so a later navigation does not seek to a stale position.
            if (State.ContainsKey("LastVideoPosition"))
            {
                VideoInterruptedPosition = State["LastVideoPosition"] as TimeSpan?;
                State.Remove("LastVideoPosition");
            }

            base.OnNavigatedTo(e);

            // One second is 10,000,000 ticks, so the interval is 333,333 ticks, about 33 ms,
            // giving roughly 30 countdown updates per second.
            timer = new DispatcherTimer() { Interval = TimeSpan.FromTicks(Convert.ToInt64(1e7 / 30)) };
            timer.Tick += new EventHandler(OnUpdate);

            // offerID stays null if the query string has no offerid entry.
            NavigationContext.QueryString.TryGetValue("offerid", out offerID);

            VideoView.Visibility = System.Windows.Visibility.Visible;

            BeldarexVideoAdModel model = BeldarexConnect.Instance.GetVideoAdByOfferID(offerID);

            // A missing model shows the failure message at once; a model with an empty URL leaves
            // the player without a source.
            if (model != null)
            {
                string videoURL = model.VideoURL;

                if (!string.IsNullOrEmpty(videoURL))
                {
                    VideoView.Source = new Uri(videoURL, UriKind.Absolute);
                }
            }
            else
            {
                MediaFailedToPlay();
            }
        }

        /// <summary>
        /// Shows an error, then leaves the page: back if there is history, otherwise to the
        /// marketplace page.
        /// </summary>
        private void MediaFailedToPlay()
        {
            MessageBox.Show("Video cannot be played, please try again.");

            if (NavigationService.CanGoBack)
            {
                videoFailed = true;
                NavigationService.GoBack();
            }
            else
            {
                BeldarexConnect.Instance.NavigateToPage("BeldarexMarketplacePage.xaml");
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (videoFailed)
            {
                videoFailed = false; //need to set back to false so the user won't be forced to stay on the page later
                base.OnNavigatingFrom(e);
                return;
            }

            //we don't want the OnNavigatingFrom for our launching of other apps (http) or being put in the state of the app.
            if (e.Uri.ToString().Equals("app://external/"))
            {
                // Saving the position here lets playback resume from the same point when the user
                // returns from the external task.
                State["LastVideoPosition"] = VideoView.Position;
                timer.Stop();
                base.OnNavigatingFrom(e);
            }
            else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                VideoView.Pause();

                // Before the video ends, the user must confirm leaving without the reward;
                // choosing Cancel stops the navigation and resumes the playback paused above.
                if (!videoFinished)
                {
                    MessageBoxResult result = MessageBox.Show("If you quit now, you will not be awarded currency. Quit anyways?", "Exit Video?", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        VideoView.Stop();
                        timer.Stop();
                        base.OnNavigatingFrom(e);
                    }
                    else
                    {
                        if (e.IsCancelable)
                        {
                            e.Cancel = true;
                        }
                        VideoView.Play();
                    }
                }
                else if (VideoGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    //we want the user to stay on the page but move to the next one the second time they press back.
                    if (e.IsCancelable)
                    {
                        e.Cancel = true;
                    }

                    // The user stays on the completion view; the next back press finds VideoGrid
                    // collapsed and reaches the final branch, which leaves the page.
                    SwapVideoView();
                }
                else
                {
                    base.OnNavigatingFrom(e);
                }
            }
            else
            {
                base.OnNavigatingFrom(e);
            }
        }

        private void VideoView_MediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            // NaturalDuration is read only once the media has opened; a 30.7 second clip gives
            // timeLength 30.
            timeLength = (int)VideoView.NaturalDuration.TimeSpan.TotalSeconds;
            VideoTime.Text = timeLength.ToString();
            TimerText.Visibility = System.Windows.Visibility.Visible;
            timer.Start();
            VideoView.Play();
            // The saved position is applied after Play starts, then cleared so it is used only
            // once.
            if (VideoInterruptedPosition != null)
            {
                VideoView.Position = VideoInterruptedPosition.Value;
                VideoInterruptedPosition = null;
            }
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            // Whole seconds remaining: with timeLength 30 and position 12.4 s, 30 - 12 = 18 is
            // shown; at or past zero the countdown label is hidden while the value keeps updating.
            int curTime = timeLength - (int)VideoView.Position.TotalSeconds;
            if (curTime <= 0)
            {
                TimerText.Visibility = System.Windows.Visibility.Collapsed;
            }
            VideoTime.Text = curTime.ToString();
        }

        private void VideoView_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Completion is reported only when an offer id was supplied, but the flag is set
            // regardless, which turns off the quit warning.
            if (!string.IsNullOrEmpty(offerID))
            {
                BeldarexConnect.Instance.RequestVideoCompleteWithOfferID(offerID);
            }
            videoFinished = true;
            
            SwapVideoView();
        }

        private void VideoView_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            MediaFailedToPlay();
        }

        #region Updating the cell view texts

        /// <summary>
        /// Toggles between the playing view and the completion view, using VideoGrid's visibility
        /// as the state. Going to completion stops playback and the timer; going back resets the
        /// countdown to the full length and restarts both.
        /// </summary>
        private void SwapVideoView()
        {
            if (VideoGrid.Visibility == System.Windows.Visibility.Visible)
            {
                VideoView.Stop();
                timer.Stop();
                TimerText.Visibility = System.Windows.Visibility.Collapsed;
                VideoGrid.Visibility = System.Windows.Visibility.Collapsed;
                InitializeVideoComplete();
                VideoCompleteGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                VideoCompleteGrid.Visibility = System.Windows.Visibility.Collapsed;
                VideoGrid.Visibility = System.Windows.Visibility.Visible;
                VideoTime.Text = timeLength.ToString();
                TimerText.Visibility = System.Windows.Visibility.Visible;
                VideoView.Play();
                timer.Start();
            }
        }

        private void InitializeVideoComplete()
        {
            BeldarexVideoAdModel videoDetails = BeldarexConnect.Instance.GetVideoAdByOfferID(offerID);

            // Only the first two buttons get a slot, Custom1 and Custom2, and any more are
            // ignored; the text fields below are refreshed on every call.
            if (!customButtonsInitialized && videoDetails.Buttons != null && videoDetails.Buttons.Count > 0)
            {
                customButtonsInitialized = true;
                for (int i = 0; i < videoDetails.Buttons.Count; i++)
                {
                    // button is declared inside the loop body, so each Click handler captures its
                    // own button and URL.
                    BeldarexVideoAdButtonModel button = videoDetails.Buttons[i];
                    switch (i)
                    {
                        case 0:
                            {
                                Custom1.Visibility = Visibility.Visible;
                                Custom1.Content = button.Name;
                                Custom1.Click += delegate(object s, RoutedEventArgs earg)
                                {
                                    LaunchPhoneCallOrWebBrowserTask(button.URL);
                                };
                            }
                            break;
                        case 1:
                            {
                                Custom2.Visibility = Visibility.Visible;
                                Custom2.Content = button.Name;
                                Custom2.Click += delegate(object s, RoutedEventArgs earg)
                                {
                                    LaunchPhoneCallOrWebBrowserTask(button.URL);
                                };
                            }
                            break;
                    }
                }
            }

            // ImageSourceConverter turns the icon URL string into an ImageSource for the Image
            // control.
            VideoIcon.Source = new ImageSourceConverter().ConvertFromString(videoDetails.IconURL) as ImageSource;
            VideoPoints.Text = videoDetails.Amount.ToString();
            VideoDescription.Text = videoDetails.Name;
            VideoCurrencyName.Text = videoDetails.CurrencyName;
        }

        private void LaunchPhoneCallOrWebBrowserTask(string url)
        {
            try
            {
                // A URL containing tel: anywhere opens the phone dialer with every tel: removed,
                // so tel:123 dials 123; anything else goes to the browser through BeldarexConnect.
                // Any exception from either launch is caught and discarded, leaving the page
                // unchanged.
                if (url.Contains("tel:"))
                {
                    var phoneCallTask = new PhoneCallTask();
                    phoneCallTask.PhoneNumber = url.Replace("tel:", string.Empty);
                    phoneCallTask.Show();
                }
                else
                {
                    BeldarexConnect.Instance.LaunchWebBrowserTask(url);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region VideoComplete functionality

        /// <summary>
        /// Restarts the video from the completion view; videoFinished stays true, so leaving during
        /// the replay shows no prompt.
        /// </summary>
        private void Replay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SwapVideoView();
        }

        /// <summary>
        /// On the completion view VideoGrid is collapsed, so a back navigation here passes straight
        /// through OnNavigatingFrom; without back history the marketplace page is opened instead.
        /// </summary>
        private void Offers_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                BeldarexConnect.Instance.NavigateToPage("BeldarexMarketplacePage.xaml");
            }
        }

        #endregion
    }
}
