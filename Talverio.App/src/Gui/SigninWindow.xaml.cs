/*
 * Runs a sign-in dialog that checks a username and hashed password through
 * Windroplr.DefaultService, and on success stores the account and a protected copy of the hash in
 * settings. The window moves through the State values. Input shows the credential panel, while
 * Verifying, Failed and Verified share a second panel. Each switch cross-fades the panels and
 * animates the height to BaseHeight plus the shown panel's height. Results and timer callbacks can
 * arrive off the UI thread, so each method that changes the UI re-posts itself to the Dispatcher.
 * Failures appear no sooner than MinimumWaitTime after the attempt began and revert to Input after
 * five seconds; success closes the window after two seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Timers;
using Talverio.Api;
using Talverio.App.I18n;
using Talverio.App.Properties;
using Talverio.App.Ui;
using Talverio.App.Util;

namespace Talverio.App.Gui
{
    /// <summary>
    /// Interaction logic for SigninWindow.xaml
    /// </summary>
    public partial class SigninWindow
    {
        #region Static

        /// <summary>
        /// Delegate types used to re-post the matching methods onto the Dispatcher thread.
        /// </summary>
        private delegate void FitToContentDelegate(Panel panel);

        private delegate void MoveToFailedDelegate(string message);

        private delegate void ParameterlessDelegate();

        private delegate void SwitchUiToStateDelegate(State state);

        private static readonly object windowMutex = new object();

        private static SigninWindow windowInstance;

        #endregion

        #region Constants

        /// <summary>
        /// Input lets the button start a sign-in; the other three states show the verifying panel
        /// with the button disabled.
        /// </summary>
        private enum State { Input, Verifying, Failed, Verified }

        /// <summary>
        /// Milliseconds, counted from signinTime, before a failed attempt's error may appear.
        /// </summary>
        private static readonly long MinimumWaitTime = 1000;

        /// <summary>
        /// Window height without a content panel; the full height is this plus the active panel's
        /// height.
        /// </summary>
        private static readonly int BaseHeight = 206;

        #endregion

        #region Local Variables

        /// <summary>
        /// Set at the end of each SwitchUiToState pass; button_Click acts only while this is Input.
        /// </summary>
        private State currentState;

        /// <summary>
        /// The original textbox border, captured on load so that GotFocus can remove the red
        /// highlight set by HandleLogin.
        /// </summary>
        private Brush borderBrush;

        /// <summary>
        /// True only when the box holds text the user typed rather than the grey placeholder;
        /// HandleLogin requires both flags.
        /// </summary>
        private bool usernameHasUserText = false;

        private bool passwordHasUserText = false;

        private Account accountDetails = null;

        /// <summary>
        /// Latest one-shot timer from MoveToFailed or MoveToVerified; each call replaces it, and
        /// Window_Closed stops the one stored.
        /// </summary>
        private System.Timers.Timer timer = null;

        /// <summary>
        /// Time in milliseconds when the current attempt started.
        /// </summary>
        private long signinTime = 0;

        #endregion

        #region Properties

        public static SigninWindow Instance
        {
            get
            {
                // Builds and shows the window on first access, checking for null again inside the
                // lock. An existing instance is returned without being shown or activated again.
                if (windowInstance == null)
                {
                    lock (windowMutex)
                    {
                        if (windowInstance == null)
                        {
                            windowInstance = new SigninWindow();
                        }
                        windowInstance.Show();
                        windowInstance.Activate();
                    }
                }

                return windowInstance;
            }
        }

        #endregion

        #region Constructor

        private SigninWindow()
        {
            WindowUtils.SetTextRendering(this);
            InitializeComponent();

            // Starts in Input, sized for the credential panel. The verifying panel starts hidden
            // and fully transparent until the first cross-fade brings it in, and both panels share
            // one top margin so they occupy the same spot.
            currentState = State.Input;
            Height = BaseHeight + credentialsPanel.Height;
            credentialsPanel.Visibility = Visibility.Visible;
            verifyingPanel.Opacity = 0;
            verifyingPanel.Visibility = Visibility.Hidden;
            credentialsPanel.Margin = new Thickness(0, 108, 0, 0);
            verifyingPanel.Margin = new Thickness(0, 108, 0, 0);
            errorText.Text = "";
        }

        #endregion

        #region Window events

        /// <summary>
        /// Window loaded event
        /// </summary>
        private void Window_Loaded(object sender, EventArgs e)
        {
            borderBrush = usernameTextbox.BorderBrush;

            if (Windroplr.TranslucentActionArea)
            {
                WindowUtils.SetTransparentBottom(this, windowActions, 43);
            }
        }

        /// <summary>
        /// Window closed event
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            lock (windowMutex)
            {
                // With the instance cleared, HandleOperationFinished recognises a closed window
                // and drops late results.
                windowInstance = null;
            }

            // Stops the last stored timer so that its callback no longer runs after closing.
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
            }
        }

        /// <summary>
        /// Window key down event
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        #endregion

        #region Action events

        /// <summary>
        /// Username gotfocus event
        /// </summary>
        private void usernameTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            // While the placeholder is showing, focusing clears it and restores normal text, style
            // and border, which also removes a red error border.
            if (usernameHasUserText == false)
            {
                usernameTextbox.BorderBrush = borderBrush;
                usernameTextbox.Text = "";
                usernameTextbox.Foreground = System.Windows.SystemColors.ControlTextBrush;
                usernameTextbox.FontStyle = FontStyles.Normal;
            }
        }

        /// <summary>
        /// Password gotfocus event
        /// </summary>
        private void passwordTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (passwordHasUserText == false)
            {
                passwordTextbox.BorderBrush = borderBrush;
                passwordTextbox.Password = "";
                passwordTextbox.Foreground = System.Windows.SystemColors.ControlTextBrush;
                passwordTextbox.FontStyle = FontStyles.Normal;
            }
        }
        
        /// <summary>
        /// Username lostfocus event
        /// </summary>
        private void usernameTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty restores the grey italic placeholder. Writing it fires
            // TextChanged while the box is unfocused, which keeps the flag false.
            if (usernameTextbox.Text.Length == 0)
            {
                usernameHasUserText = false;
                usernameTextbox.Foreground = Brushes.LightGray;
                usernameTextbox.FontStyle = FontStyles.Italic;
                usernameTextbox.Text = "your.email@mail.example";
            }
            else
            {
                usernameHasUserText = true;
            }
        }

        /// <summary>
        /// Password lostfocus event
        /// </summary>
        private void passwordTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The same placeholder handling for the password; the placeholder goes into Password,
            // so it shows as masked characters.
            if (passwordTextbox.Password.Length == 0)
            {
                passwordHasUserText = false;
                passwordTextbox.Foreground = Brushes.LightGray;
                passwordTextbox.FontStyle = FontStyles.Italic;
                passwordTextbox.Password = "password";
            }
            else
            {
                passwordHasUserText = true;
            }
        }

        /// <summary>
        /// Username text changed event
        /// </summary>
        private void usernameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text counts as typed only while the box is focused and non-empty, so the placeholder
            // written on focus loss never sets the flag.
            if (usernameTextbox.IsFocused && usernameTextbox.Text.Length > 0)
            {
                usernameHasUserText = true;
            }
            else
            {
                usernameHasUserText = false;
            }
        }

        /// <summary>
        /// Password text changed event
        /// </summary>
        private void passwordTextbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password counterpart of the username rule.
            if (passwordTextbox.IsFocused && passwordTextbox.Password.Length > 0)
            {
                passwordHasUserText = true;
            }
            else
            {
                passwordHasUserText = false;
            }
        }

        /// <summary>
        /// Go to forgot password route event
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens Windroplr.ForgotSite rather than the hyperlink's own target.
            IntegrationUtil.OpenInBrowser(Windroplr.ForgotSite);
        }

        /// <summary>
        /// Button click event
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Clicks outside Input are ignored; the button is also disabled in those states.
            switch (currentState)
            {
                case State.Input:
                    HandleLogin();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region UI Functions

        /// <summary>
        /// Handles the login event
        /// </summary>
        private void HandleLogin()
        {
            bool error = false;
            
            // Both fields are checked before deciding, so each missing one gets a red border at
            // once.
            if (usernameHasUserText == false)
            {
                error = true;
                usernameTextbox.BorderBrush = Brushes.Red;
            }

            if (passwordHasUserText == false)
            {
                error = true;
                passwordTextbox.BorderBrush = Brushes.Red;
            }

            if (!error)
            {
                // The time is taken before the switch to Verifying, so the minimum wait covers the
                // whole visible verifying phase.
                signinTime = DateTimeUtils.CurrentTimeInMilliseconds();
                SwitchUiToState(State.Verifying);

                // The password is sent only as the AuthUtils.Sha1Hash value, which is also what
                // gets stored on success.
                var credentials = new UserCredentials(usernameTextbox.Text, AuthUtils.Sha1Hash(passwordTextbox.Password));
                var op = Windroplr.DefaultService.AccountDetails(credentials);

                // The handler is attached before Execute and captures the credentials, so the hash
                // is available to save on success.
                op.OperationFinish += delegate
                {
                    HandleOperationFinished(credentials, op);
                };

                op.Execute();
            }
        }

        /// <summary>
        /// Handles when an operation finishes
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="op"></param>
        private void HandleOperationFinished(UserCredentials credentials, AccountDetailsOperation op)
        {
            // A null instance means the window closed while the request ran, so the result is
            // dropped.
            if (windowInstance == null)
            {
                Logger.Debug("Window already closed; discarding request...");
                return;
            }

            if (op.IsSuccessful)
            {
                // Base64 encoding below turns the encrypted bytes into text for the string
                // setting, and the account is saved alongside it.
                accountDetails = op.Result;
                // The hash signs every request, so it is stored protected for this Windows user.
                Settings.Default.HashedPassword = Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(
                    System.Text.Encoding.UTF8.GetBytes(credentials.HashedPassword), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                Settings.Default.Account = op.Result;
                Settings.Default.Save();
                // Settings are filled and saved before this call, so the service takes the new
                // credentials from them.
                Windroplr.UpdateServiceUserCredentialsFromSettings();
                MoveToVerified();
            }
            else
            {
                Logger.Debug("Login failed: " + op.ErrorStatus + " " + op.StatusCode + " " + op.ErrorDetails);
                var duration = DateTimeUtils.CurrentTimeInMilliseconds() - signinTime;

                // Handle ultra-quick response with delayed error
                if (duration < MinimumWaitTime)
                {
                    // Re-enters this method after the rest of the minimum wait instead of showing
                    // the error at once. Example: a failure after 300 ms sets a 700 ms one-shot
                    // timer, and the second pass measures about 1000 ms and reaches the error
                    // branches. The timer fires on a pool thread, which MoveToFailed handles.
                    System.Timers.Timer delayTimer = new System.Timers.Timer();
                    delayTimer.AutoReset = false;
                    delayTimer.Interval = MinimumWaitTime - duration;
                    delayTimer.Elapsed += delegate(object s, ElapsedEventArgs e)
                    {
                        HandleOperationFinished(credentials, op);
                    };
                    delayTimer.Start();
                }
                else if (op.ErrorStatus == System.Net.WebExceptionStatus.NameResolutionFailure || op.ErrorStatus == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    // DNS lookup and connection failures share one connection message, and proxy
                    // name failures get their own.
                    MoveToFailed(Strings.SigninWindow_Text_ErrorConnectionFailed);
                }
                else if (op.ErrorStatus == System.Net.WebExceptionStatus.ProxyNameResolutionFailure)
                {
                    MoveToFailed(Strings.SigninWindow_Text_ErrorProxyConnectionFailed);
                }
                else
                {
                    // Every other failure is translated by ErrorL10nHelper from the operation's
                    // details.
                    MoveToFailed(ErrorL10nHelper.Default.LocalizedError(op));
                }
            }
        }

        /// <summary>
        /// Move to failed
        /// </summary>
        /// <param name="message">failure reason</param>
        private void MoveToFailed(string message)
        {
            // Callers may be on a pool thread, so the call is re-posted to the Dispatcher with the
            // same message and this pass returns.
            if (!Dispatcher.CheckAccess())
            {
                MoveToFailedDelegate m = new MoveToFailedDelegate(MoveToFailed);
                Dispatcher.BeginInvoke(m, new object[] { message });
                return;
            }

            errorText.Text = message;

            SwitchUiToState(State.Failed);

            // After five seconds the one-shot timer returns the window to Input for another try;
            // SwitchUiToState moves that call to the UI thread itself.
            timer = new System.Timers.Timer();
            timer.Interval = 5000;
            timer.AutoReset = false;
            timer.Elapsed += delegate(object s, ElapsedEventArgs e)
            {
                SwitchUiToState(State.Input);
            };
            timer.Enabled = true;
        }

        /// <summary>
        /// move to verified
        /// </summary>
        private void MoveToVerified()
        {
            // The same Dispatcher re-post as in MoveToFailed.
            if (!Dispatcher.CheckAccess())
            {
                ParameterlessDelegate p = new ParameterlessDelegate(MoveToVerified);
                Dispatcher.BeginInvoke(p, new object[] { });
                return;
            }

            SwitchUiToState(State.Verified);

            // Two seconds after success the window closes. Close is posted to the Dispatcher
            // because Elapsed runs on a pool thread.
            timer = new System.Timers.Timer();
            timer.Interval = 2000;
            timer.AutoReset = false;
            timer.Elapsed += delegate(object s, ElapsedEventArgs e)
            {
                ParameterlessDelegate p = new ParameterlessDelegate(Close);
                Dispatcher.BeginInvoke(p, new object[] { });
            };
            timer.Enabled = true;
        }

        /// <summary>
        /// switches visibility of items on the window
        /// </summary>
        /// <param name="state">the window state</param>
        private void SwitchUiToState(State state)
        {
            // Calls from another thread are re-posted, so currentState changes only once the
            // posted call runs.
            if (!Dispatcher.CheckAccess())
            {
                SwitchUiToStateDelegate s = new SwitchUiToStateDelegate(SwitchUiToState);
                Dispatcher.BeginInvoke(s, new object[] { state });
                return;
            }

            Panel panel;

            // Input fades the verifying panel out and the credentials in. The other three states
            // fade towards the verifying panel even when it is already visible. They differ in
            // label text, progress colour, the indeterminate animation and whether the error text
            // shows.
            switch (state)
            {
                case State.Input:
                    errorText.Visibility = Visibility.Hidden;
                    button.IsEnabled = true;

                    AnimationUtils.CrossFade(verifyingPanel, credentialsPanel, Visibility.Collapsed);
                    panel = credentialsPanel;
                    break;

                case State.Verifying:
                    errorText.Visibility = Visibility.Hidden;
                    button.IsEnabled = false;

                    verifyingLabel.Content = Strings.SigninWindow_Label_VerifyingCredentials;
                    verifyingProgress.IsIndeterminate = true;
                    AnimationUtils.ChangeForegroundColorTo(verifyingProgress, Colors.DodgerBlue);

                    AnimationUtils.CrossFade(credentialsPanel, verifyingPanel, Visibility.Collapsed);
                    panel = verifyingPanel;
                    break;

                case State.Verified:
                    errorText.Visibility = Visibility.Hidden;
                    button.IsEnabled = false;

                    verifyingLabel.Content = Strings.SigninWindow_Label_VerifyingCredentialsAuthenticated;
                    verifyingProgress.IsIndeterminate = false;
                    AnimationUtils.ChangeForegroundColorTo(verifyingProgress, Colors.Green);

                    AnimationUtils.CrossFade(credentialsPanel, verifyingPanel, Visibility.Collapsed);
                    panel = verifyingPanel;
                    break;

                case State.Failed:
                    errorText.Visibility = Visibility.Visible;
                    button.IsEnabled = false;

                    verifyingLabel.Content = Strings.SigninWindow_Label_VerifyingCredentialsFailed;
                    verifyingProgress.IsIndeterminate = false;
                    AnimationUtils.ChangeForegroundColorTo(verifyingProgress, Colors.Red);

                    AnimationUtils.CrossFade(credentialsPanel, verifyingPanel, Visibility.Collapsed);
                    panel = verifyingPanel;
                    break;

                default:
                    throw new ArgumentException("Unknown state: " + currentState);
            }

            // FitToContent is queued after the layout update, so the panel's ActualHeight reflects
            // the new content before the height animation starts.
            UpdateLayout();
            Dispatcher.BeginInvoke(new FitToContentDelegate(FitToContent), new object[] { panel });
            currentState = state;
        }

        /// <summary>
        /// animates resizing the window to fit the content
        /// </summary>
        private void FitToContent(Panel panel)
        {
            // The target height is BaseHeight plus the panel's measured height; for example, a
            // 120-unit panel gives 326.
            AnimationUtils.ResizeHeight(this, BaseHeight + panel.ActualHeight, this);
        }

        #endregion
    }
}
