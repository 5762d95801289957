/*
 * Shows the signed-in account in one reusable window whose static instance is cleared again when
 * the window closes. On load the window draws the Account stored in the application settings, asks
 * for fresh details when credentials exist, and subscribes to settings changes. A stored result or
 * a sign-out then redraws the view through UpdateAccountDetails, which moves itself onto the UI
 * thread and fills every label for either a missing account or the account's type, limits, used
 * space and creation date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Diagnostics;
using Talverio.Api;
using System.Windows.Media.Animation;
using Talverio.App.Util;
using Talverio.App.I18n;

namespace Talverio.App.Gui
{
	public partial class AccountWindow : Window
	{
		private static readonly object windowMutex = new object();
		private static AccountWindow windowInstance = null;
		/// <summary>
		/// Creates the window on first access and shows and activates it, and the second null check
		/// inside the lock lets only one thread create it. Show and Activate run only on a call
		/// that found no instance. Window_Closed resets the field, so the next access builds a new
		/// window.
		/// </summary>
		public static AccountWindow Instance
		{
			get
			{
				if (null == windowInstance)
				{
					lock (windowMutex)
					{
						if (null == windowInstance)
						{
							windowInstance = new AccountWindow();
						}
						windowInstance.Show();
						windowInstance.Activate();
					}
				}
				return windowInstance;
			}
		}

		/// <summary>
		/// Lets UpdateAccountDetails pass itself to Dispatcher.BeginInvoke.
		/// </summary>
		private delegate void ParameterlessDelegate();

		/// <summary>
		/// Kept so that Window_Closed removes the same handler instance that Window_Loaded added.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler settingsChanged;

		private AccountWindow()
		{
			WindowUtils.SetTextRendering(this);
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateAccountDetails();

			// automatically update the account details if user credentials are set.
			if (Windroplr.AreUserCredentialsSet)
			{
				// On success the result is written to the Account setting. Setting it raises the
				// settings' PropertyChanged event, which the handler below turns into a redraw, so
				// this callback does not touch any controls itself.
				AccountDetailsOperation op = Windroplr.DefaultService.AccountDetails(null);
				op.OperationFinish += (os, oe) =>
				{
					if (op.IsSuccessful)
					{
						Talverio.App.Properties.Settings.Default.Account = op.Result;
					}
					else
					{
						Logger.Debug("Failed to update account details: " + op.ErrorStatus + " (" + op.StatusCode + ") " + op.ErrorDetails);
					}
				};
				op.Execute();

			}

			// Registered on load and removed when the window closes, so a closed window is not
			// kept reachable or redrawn.
			settingsChanged = (pcs, pce) =>
			{
				// Only a change to Account redraws the view; other settings changes leave it as it
				// is.
				if ("Account".Equals(pce.PropertyName))
				{
					this.UpdateAccountDetails();
				}
			};
			Talverio.App.Properties.Settings.Default.PropertyChanged += settingsChanged;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			Talverio.App.Properties.Settings.Default.PropertyChanged -= settingsChanged;
			lock (windowMutex)
			{
				windowInstance = null;
			}
		}

		private void signoutButton_Click(object sender, RoutedEventArgs e)
		{
			// Clearing Account also raises the Account change, so an open window redraws to its
			// "Not configured" state. Saving persists the cleared values before the service
			// credentials are refreshed from them.
			Properties.Settings.Default.Account = null;
			Properties.Settings.Default.HashedPassword = null;
			Properties.Settings.Default.RecentDrops = null;
			Properties.Settings.Default.Save();

			Windroplr.UpdateServiceUserCredentialsFromSettings();

			SigninWindow.Instance.Activate();
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void UpdateAccountDetails()
		{
			// Settings changes and the details request can arrive on other threads. In that case
			// the call is queued on the window's dispatcher and returns at once, and the queued
			// call runs the rest on the UI thread.
			if (!Dispatcher.CheckAccess())
			{
				ParameterlessDelegate d = UpdateAccountDetails;
				this.Dispatcher.BeginInvoke(d);
				return;
			}

			Account account = Properties.Settings.Default.Account;

			// With no account every value shows "n/a", the progress bar animates to zero, and the
			// rows for expiry, used-space text and drop count shrink to zero height.
			if (null == account)
			{
				this.signoutButton.Content = "Sign in";
				this.emailValueTextbox.IsEnabled = false;
				this.emailValueTextbox.Text = "Not configured";
				this.accountTypeValueLabel.Content = "n/a";
				this.accountTypeValueLabel.Foreground = SystemColors.GrayTextBrush;
				this.accountTypeExpiresLabel.ResizeHeight(0);
				this.fileLimitValueLabel.IsEnabled = false;
				this.fileLimitValueLabel.Content = "n/a";
				this.bonusSpaceValueLabel.IsEnabled = false;
				this.bonusSpaceValueLabel.Content = "n/a";

				this.usedSpaceProgress.AnimatedProgress(0, new AnimationParams() { Duration = 500 });
				this.usedSpaceValueLabel.IsEnabled = false;
				this.usedSpaceValueLabel.Content = "n/a";
				this.usedSpaceDescriptionLabel.ResizeHeight(0);

				this.createdLabel.Content = "No account configured...";
				this.dropCountLabel.ResizeHeight(0);
				this.teamInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				this.signoutButton.Content = "Sign out";
				this.emailValueTextbox.IsEnabled = true;
				this.emailValueTextbox.Text = account.Email ;
				this.accountTypeValueLabel.IsEnabled = true;

				// Each type sets the label text and colour and collapses or shows the team panel,
				// because an earlier redraw may have shown it. The expiry row is 28 high for Pro,
				// and for Teams only when SubscriptionEnd is above zero; otherwise it is 0.
				switch (account.AccountType)
				{
					case AccountType.Pro:
						this.accountTypeValueLabel.Content = Strings.AccountWindow_Label_AccountType_Pro;
						this.accountTypeValueLabel.Foreground = Brushes.DarkGreen;
						this.accountTypeExpiresLabel.ResizeHeight(28);
						DateTime proEnd = DateTimeUtils.MillisecondsToDateTime(account.SubscriptionEnd);
						this.accountTypeExpiresLabel.Content = string.Format(Strings.AccountWindow_Label_Expires, proEnd);
						// in case the account switched away from Team Account we disable Team related labels.
						this.teamInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
						break;

					case AccountType.Regular:
						this.accountTypeValueLabel.Content = Strings.AccountWindow_Label_AccountType_Regular;
						this.accountTypeValueLabel.Foreground = SystemColors.WindowTextBrush;
						this.accountTypeExpiresLabel.ResizeHeight(0);
						// in case the account switched away from Team Account we disable Team related labels.
						this.teamInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
						break;

					case AccountType.Teams:
						this.teamInfoPanel.Visibility = System.Windows.Visibility.Visible;
						this.accountTypeValueLabel.Content = Strings.AccountWindow_Label_AccountType_Team;
						this.accountTypeValueLabel.Foreground = Brushes.DarkGreen;
						this.teamAdminValueLabel.Content = account.TeamAdmin ? Strings.Global_Yes : Strings.Global_No;
						this.teamAdminValueLabel.Foreground = account.TeamAdmin ? Brushes.DarkGreen : Brushes.DarkRed;
						this.subdomainValueTextbox.Text = account.Subdomain;

						this.accountTypeExpiresLabel.ResizeHeight(0);
						if (account.SubscriptionEnd > 0)
						{
							this.accountTypeExpiresLabel.ResizeHeight(28);
							DateTime teamEnd = DateTimeUtils.MillisecondsToDateTime(account.SubscriptionEnd);
							this.accountTypeExpiresLabel.Content = string.Format(Strings.AccountWindow_Label_Expires, teamEnd);
						}
						break;
				}

				this.fileLimitValueLabel.IsEnabled = true;
				this.fileLimitValueLabel.Content = TextUtils.HumanReadableSizeInBytes(account.MaxUploadSize);

				this.bonusSpaceValueLabel.IsEnabled = true;
				// A size is shown only when ExtraSpace is positive; otherwise the "none" string is
				// shown.
				this.bonusSpaceValueLabel.Content = account.ExtraSpace > 0 ? TextUtils.HumanReadableSizeInBytes(account.ExtraSpace) : Strings.AccountWindow_Label_BonusSpaceNone;


				// Used space as a percentage of the total. For example, 900 used of 1000 gives
				// 90.0, which picks OrangeRed below and shows as "90%". Values from 80 up to just
				// under 90 are Orange, and 100 or more is Red.
				double percentage = ((double)account.UsedSpace / (double)account.TotalSpace) * 100.0;
				if (percentage >= 100)
				{
					this.usedSpaceProgress.Foreground = Brushes.Red;
				}
				else if (percentage >= 90)
				{
					this.usedSpaceProgress.Foreground = Brushes.OrangeRed;
				}
				else if (percentage >= 80)
				{
					this.usedSpaceProgress.Foreground = Brushes.Orange;
				}
				else
				{
					this.usedSpaceProgress.Foreground = Brushes.Green;
				}

				this.usedSpaceValueLabel.IsEnabled = true;
				this.usedSpaceValueLabel.Content = string.Format("{0:0}%", percentage);
				this.usedSpaceDescriptionLabel.Content = string.Format("{0} / {1}",
					TextUtils.HumanReadableSizeInBytes(account.UsedSpace), TextUtils.HumanReadableSizeInBytes(account.TotalSpace));

				this.usedSpaceProgress.AnimatedProgress(percentage, new AnimationParams() { Duration = 500 });
				this.usedSpaceDescriptionLabel.ResizeHeight(28);

				// The creation date is written as the full month name, the day and the four-digit
				// year, after the localized label.
				DateTime created = DateTimeUtils.MillisecondsToDateTime(account.CreatedAt);
				this.createdLabel.Content = string.Format("{0} {1:MMMM d, yyyy}",
					Strings.AccountWindow_Label_Created, created);
				this.dropCountLabel.ResizeHeight(28);
				this.dropCountLabel.Content = string.Format(Strings.AccountWindow_Label_DropCount, account.DropCount);
			}
		}
	}
}
