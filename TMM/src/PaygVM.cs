/*
 * View model for the on-demand (pay-as-you-go) claim. UpdatePaygVM runs on each timer tick and
 * after every claim change or start; it reads the account's session details and derives the
 * running flag, expiry text, countdown and pool status, updates the notification, and schedules an
 * early recheck near expiry. StartPaygCommand asks the user to confirm, then calls StartPayg,
 * which starts or extends the session and refreshes the view. UpdateExtendDuration turns the
 * configured claim length in minutes into the start and extend labels. IsStarting and
 * AskingConfirmation together drive CanStartPayg.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Brimeto.Licensing.V2;
using Xamarin.Forms;
using TMM.Pages.ViewModels;
using TMM.Resx;

namespace TMM
  {
  public class PaygVM : BaseViewModel
    {
    public const int INITIAL_PAYG_UPDATE_TIME = 2000;
    public const int PAYG_UPDATE_TIME = 30000;
    private PaygClaim paygClaim;

    private string paygStatus;
    private string paygCountdown;
    private bool isPaygRunning;
    private bool isStarting;
    private bool askingConfirmation;
    private string extendDurationAction;
    private string paygPoolStatus;

    private string licExpiry;
    private string startDurationAction;

    public PaygVM()
      {

      }

    /// <summary>
    /// Fills the start and extend labels from the claim duration in the app settings; they stay
    /// null until this or UpdateExtendDuration runs.
    /// </summary>
    public void Init()
      {
      UpdateExtendDuration(DependencyService.Get<ApplicationModel>().Settings.OnDemandClaimDuration);
      }

    /// <summary>
    /// Called by the timer in order to update the Payg details
    /// </summary>
    /// <param name="state"></param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void UpdatePaygVM(object state)
      {
      // Synchronized locks this instance, so two calls of this method never overlap, whether they
      // come from the timer, a claim change, a finished start or the recheck below. The claim is
      // read once into a local, so the null test and the text use the same object.
      PaygClaim claim = PaygClaim;
      // Example: for a claim of 12 hours named P, the paygHoursAvailable template gets {x}
      // replaced by 12 and {p} by P.
      PaygPoolStatus = claim == null ? "noOnDemandClaimSelected".Translate() : "paygHoursAvailable".Translate().Replace("{x}", claim.QuantityAsHours.ToString()).Replace("{p}", claim.Name);
      var licenseInfo = DependencyService.Get<ApplicationModel>().CurrentUserAccount.GetPaygDetails();
      // A session counts as running exactly when the account returns details for it.
      IsPaygRunning = licenseInfo != null;
      DependencyService.Get<ApplicationModel>().UpdateSubscriptionUI();
      if (IsPaygRunning)
        {
        // Remaining time is the parsed expiry minus UtcNow; it becomes negative once that moment
        // has passed.
        System.TimeSpan licRemainingTime = (System.DateTime.Parse(licenseInfo.UTCExpiryDateTime) - System.DateTime.UtcNow);
        LicExpiry = DependencyService.Get<IOsSpecific>().FormatAsDateTimeString(System.DateTime.Parse(licenseInfo.UTCExpiryDateTime).ToLocalTime());
        PaygStatus = "paygClaimExpiresInMinutes".Translate();

        string countdown;
        // Only the hour and minute components are used: 0 h 25 min gives "25min", 2 h 0 min gives
        // "2h", 1 h 30 min gives "1h 30min", and 0 h 0 min gives "0min".
        if (licRemainingTime.Hours == 0)
          {
          countdown = $"{licRemainingTime:%m}min";
          }
        else if (licRemainingTime.Minutes == 0)
          {
          countdown = $"{licRemainingTime:%h}h";
          }
        else
          {
          countdown = $"{licRemainingTime:%h}h {licRemainingTime:%m}min";
          }
        // The countdown is posted to the main thread because this method may run on a timer or
        // task thread and the label is bound to the UI.
        Device.BeginInvokeOnMainThread(() =>
        {
          PaygCountdown = countdown;
        });

        // The notification is touched only when a claim is selected and the user is logged in.
        if (CanExtendOrStartClaim)
          {
          DependencyService.Get<IMessage>().UpdateOnDemandNotification(licRemainingTime.Hours, licRemainingTime.Minutes, licRemainingTime.Seconds);
          }

        // Within 30 s of expiry, or after it, a one-off rerun is scheduled after the remaining
        // time; Math.Abs turns a negative remaining time into a positive delay. Example: 12 s left
        // schedules a rerun in 12 s; -5 s schedules one in 5 s.
        double refetchTime = 30000;
        if (licRemainingTime.TotalMilliseconds <= refetchTime)
          {
          LOG.I(nameof(UpdatePaygVM) + $": On-demand might expire in {licRemainingTime.TotalSeconds} seconds. Scheduling a refetch.");

          Task.Delay((int)Math.Abs(licRemainingTime.TotalMilliseconds)).ContinueWith((task) =>
          {
            LOG.I(nameof(UpdatePaygVM) + $": On-demand might be expired. Refetching On-Demand Data.");
            UpdatePaygVM(state);
          });
          }
        }
      else
        {
        // Without a session, expiry and countdown are cleared and the notification is set to zero
        // time; the countdown then shows the inactive text.
        LicExpiry = string.Empty;
        PaygCountdown = string.Empty;

        if (CanExtendOrStartClaim)
          {
          DependencyService.Get<IMessage>().UpdateOnDemandNotification(0, 0, 0);
          }
        IsPaygRunning = false;
        PaygCountdown = "inactiveClaim".Translate();
        }
      }

    /// <summary>
    /// Makes sure the on demand claim drawer displays the same information as the settings screen
    /// </summary>
    /// <param name="claim"></param>
    public void UpdatePaygClaim(string claim)
      {
      // A null or empty string means no claim. A parse failure, or any exception from the refresh
      // that follows, leaves no claim selected; the error is logged and not passed on.
      try
        {
        PaygClaim = string.IsNullOrEmpty(claim) ? null : TMM.PaygClaim.Parse(claim);
        UpdatePaygVM(null);
        }
      catch (Exception e)
        {
        LOG.E(nameof(UpdatePaygClaim), e);
        PaygClaim = null;
        }
      }

    public bool CanExtendOrStartClaim
      {
      get
        {
        // Recomputed on every read. The PaygClaim setter raises this property's change event, but
        // a change in login state raises none from this class.
        return PaygClaim != null && DependencyService.Get<ApplicationModel>().CurrentUserAccount.IsLoggedIn();
        }
      }


    public PaygClaim PaygClaim
      {
      get { return paygClaim; }
      set
        {
        // Logged on every null assignment, even when the claim was already null.
        if (value == null)
          {
          LOG.I(@"PaygClaim is set to null. No extend or start possible.");
          }
        if (Equals(value, paygClaim)) return;
        paygClaim = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(CanExtendOrStartClaim));
        }
      }

    public string ExtendDurationAction
      {
      get { return extendDurationAction; }
      set
        {
        if (Equals(value, extendDurationAction)) return;
        extendDurationAction = value;
        OnPropertyChanged();
        }
      }

    public string StartDurationAction
      {
      get { return startDurationAction; }
      set
        {
        if (Equals(value, startDurationAction)) return;
        startDurationAction = value;
        OnPropertyChanged();
        }
      }

    public string PaygStatus
      {
      get
        { return paygStatus; }
      private set
        {
        if (value == paygStatus)
          {
          return;
          }

        paygStatus = value;
        OnPropertyChanged();
        }
      }

    public string PaygAction
      {
      get
        {
        // While a session runs, the extend text gets {T} replaced by LicExpiry, so the setters of
        // both IsPaygRunning and LicExpiry raise this property.
        return !IsPaygRunning
            ? "paygActionStart".Translate()
            : "paygActionExtend".Translate().Replace("{T}", LicExpiry);
        }
      }

    public string LicExpiry
      {
      get
        { return licExpiry; }
      set
        {
        if (value == licExpiry)
          {
          return;
          }

        licExpiry = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(PaygAction));
        }
      }

    public string PaygPoolStatus
      {
      get
        { return paygPoolStatus; }
      private set
        {
        if (value == paygPoolStatus)
          {
          return;
          }

        paygPoolStatus = value;
        OnPropertyChanged();
        }
      }

    public string PaygCountdown
      {
      get { return paygCountdown; }

      private set
        {
        if (value == paygCountdown)
          {
          return;
          }

        paygCountdown = value;
        OnPropertyChanged();
        }
      }

    public bool IsPaygRunning
      {
      get
        {
        return isPaygRunning;
        }

      set
        {
        if (value == isPaygRunning)
          {
          return;
          }

        isPaygRunning = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(PaygAction));
        }
      }

    public bool IsStarting
      {
      get { return isStarting; }
      set
        {
        if (isStarting == value) return;
        isStarting = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(CanStartPayg));
        }
      }

    public bool AskingConfirmation
      {
      get { return askingConfirmation; }
      set
        {
        if (askingConfirmation == value) return;
        askingConfirmation = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(CanStartPayg));
        }
      }

    /// <summary>
    /// False while a start is in progress or the confirm dialog is open; both of those setters
    /// raise this property.
    /// </summary>
    public bool CanStartPayg
      {
      get { return !isStarting && !askingConfirmation; }
      }

    public RelayCommand StartPaygCommand
      {
      get
        {
        return new RelayCommand(async o =>
        {
          // A tap is ignored while a start or a confirmation is already under way. For a start
          // without an antenna a different confirm text is shown; an extend always uses the extend
          // text.
          lock (this)
            {
            if (IsStarting) return;
            if (AskingConfirmation) return;
            }
          string titleKey = @"confirmPaygExtend";
          if (!IsPaygRunning)
            {
            bool hasAntenna = DependencyService.Get<ApplicationModel>().GnssHelper.HasAntenna();
            titleKey = hasAntenna ? @"confirmPaygStart" : @"confirmPaygStartNoAntenna";
            }
          // AskingConfirmation stays true for the whole dialog, so CanStartPayg is false
          // meanwhile; a declined dialog returns without starting.
          AskingConfirmation = true;
          bool ret = await DependencyService.Get<IMessage>().Confirm("paygAlertTitle".Translate(), titleKey.Translate());
          AskingConfirmation = false;
          if (!ret) return;
          await StartPayg();
        });
        }
      }


    /// <summary>
    /// start or extend payg session for claim
    /// </summary>
    /// <returns></returns>
    public async Task StartPayg()
      {
      // The check and the set share one lock, so of two concurrent calls only one passes and the
      // other returns at once.
      lock (this)
        {
        if (IsStarting) return;
        IsStarting = true;
        }
      string opmbl = string.Empty; // currently we request the mobile number client side, see also SettingsDrawer
      // If this throws, IsStarting is still reset so later attempts are possible.
      try
        {
        await PayAsYouGo.StartPayg(PaygClaim, opmbl);
        // Refreshing right after the start shows the new expiry without waiting for the next timer
        // tick.
        UpdatePaygVM(null);
        }
      finally
        {
        lock (this)
          {
          IsStarting = false;
          }
        }
      }

    /// <summary>
    /// Called globally by the app via MessageCenter on app startup and on demand claim
    /// duration change in the settings drawer. 
    /// Computes the human-readable time a to-be-started or extended on-demand should have.
    /// </summary>
    /// <param name="settingsOnDemandClaimDuration">time in minutes a started or extended on-demand session should be</param>
    public void UpdateExtendDuration(int settingsOnDemandClaimDuration)
      {
      // Example: 90 gives 1 whole hour and 30 rest minutes, so the singular hour key and the
      // plural minutes key are used; 120 gives "2 hours " with a trailing space, and 0 gives empty
      // time text.
      int wholeHours = settingsOnDemandClaimDuration / 60;
      int restMinutes = settingsOnDemandClaimDuration % 60;
      var tb = new StringBuilder();
      if (wholeHours == 1)
        {
        tb.Append($"{wholeHours} {"hour".Translate()} ");
        }
      else if (wholeHours > 1)
        {
        tb.Append($"{wholeHours} {"hours".Translate()} ");
        }

      if (restMinutes == 1)
        {
        tb.Append($"{restMinutes} {"minute".Translate()}");
        }
      else if (restMinutes > 1)
        {
        tb.Append($"{restMinutes} {"minutes".Translate()}");
        }
      // {T} in each translated template is replaced by the same time text.
      ExtendDurationAction = "paygExtendN".Translate().Replace("{T}", tb.ToString());
      StartDurationAction = "paygStartN".Translate().Replace("{T}", tb.ToString());
      OnPropertyChanged(nameof(PaygAction));
      }

    }
  }
