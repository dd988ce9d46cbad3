/*
 * Bindable data for averaging GNSS positions into one point, plus the nested processor that fills
 * it. Each position passed to ProcessPosition is first filtered by horizontal precision, then
 * compared with the best single position seen so far. It is added to a SmartPositionAverager only
 * if it matches that best one in solution rank and green state; a better rank or a change of green
 * state starts a new averager. After each position that passes the filter, the processor writes
 * the formatted average into the parent's read-only properties. Reset clears the state and blanks
 * them.
 */
using Android.App;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TMM.Annotations;

namespace TMM
  {
  public class PointAveragerData : INotifyPropertyChanged
    {
    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

    private string pointName;

    public string PointName
      {
      get { return pointName; }
      set
        {
        if (value == pointName) return;
        pointName = value;
        OnPropertyChanged();
        }
      }

    private string comments;

    public string Comments
      {
      get { return comments; }
      set
        {
        if (value == comments) return;
        comments = value;
        OnPropertyChanged();
        }
      }

    private double antennaHeight;

    /// <summary>
    /// Subtracted from the averaged height and elevation to give values at ground; NaN means
    /// unknown and makes both ground values NaN.
    /// </summary>
    public double AntennaHeight
      {
      get { return antennaHeight; }
      set
        {
        if (value.Equals(antennaHeight)) return;
        antennaHeight = value;
        OnPropertyChanged();
        }
      }

    /// <summary>
    /// The read-only properties from here on are written only by the nested processor; as a nested
    /// class it can reach their private setters.
    /// </summary>
    private int pointCount;

    public int PointCount
      {
      get { return pointCount; }
      private set
        {
        if (value == pointCount) return;
        pointCount = value;
        OnPropertyChanged();
        }
      }

    private string latitude;

    public string Latitude
      {
      get { return latitude; }
      private set
        {
        if (value == latitude) return;
        latitude = value;
        OnPropertyChanged();
        }
      }

    private string longitude;

    public string Longitude
      {
      get { return longitude; }
      private set
        {
        if (value == longitude) return;
        longitude = value;
        OnPropertyChanged();
        }
      }

    private string heightAtGround;

    public string HeightAtGround
      {
      get { return heightAtGround; }
      private set
        {
        if (value == heightAtGround) return;
        heightAtGround = value;
        OnPropertyChanged();
        }
      }

    private string elevationAtGround;

    public string ElevationAtGround
      {
      get { return elevationAtGround; }
      private set
        {
        if (value == elevationAtGround) return;
        elevationAtGround = value;
        OnPropertyChanged();
        }
      }

    private string horizontalPrecision;

    public string HorizontalPrecision
      {
      get { return horizontalPrecision; }
      private set
        {
        if (value == horizontalPrecision) return;
        horizontalPrecision = value;
        OnPropertyChanged();
        }
      }

    private string verticalPrecision;

    public string VerticalPrecision
      {
      get { return verticalPrecision; }
      private set
        {
        if (value == verticalPrecision) return;
        verticalPrecision = value;
        OnPropertyChanged();
        }
      }

    private bool canFinishOrReset;

    public bool CanFinishOrReset
      {
      get { return canFinishOrReset; }
      private set
        {
        if (value == canFinishOrReset) return;
        canFinishOrReset = value;
        OnPropertyChanged();
        }
      }

    /// <summary>
    /// The processor reads its precision thresholds once, in its constructor, so they stay fixed
    /// for the life of this object.
    /// </summary>
    public PointAveragerData(ApplicationInstance instance)
      {
      PositionProcessor = new AveragerPositionProcessor(instance, this);
      }

    internal AveragerPositionProcessor PositionProcessor { get; set; }

    internal class AveragerPositionProcessor : IPositionProcessor
      {
      /// <summary>
      /// When true, Cleanup cancels the calling activity.
      /// </summary>
      public bool CancelActivityOnCleanup { get; set; } = true;

      private readonly ApplicationInstance instance;
      private readonly PointAveragerData parent;
      private readonly double goodPrecisionThreshold;
      private readonly double badPrecisionThreshold;

      /// <summary>
      /// bestSinglePosition and averager are null together before the first accepted position and
      /// after Reset; ProcessPosition sets both together, and BestSoFar relies on that pairing.
      /// </summary>
      private Position bestSinglePosition;
      internal SmartPositionAverager averager;

      /// <summary>
      /// The fields are cleared under the same lock ProcessPosition holds; because averager is then
      /// null, UpdateUIData blanks every bound value.
      /// </summary>
      public void Reset()
        {
        lock (this)
          {
          bestSinglePosition = null;
          averager = null;
          }
        UpdateUIData();
        }

      public AveragerPositionProcessor(ApplicationInstance instance, PointAveragerData parent)
        {
        this.instance = instance;
        this.parent = parent;


        goodPrecisionThreshold =
            instance.AppModel.CurrentUserAccount.GetGoodPrecisionThreshold(instance.CallingApplicationId);
        badPrecisionThreshold =
            instance.AppModel.CurrentUserAccount.GetBadPrecisionThreshold(instance.CallingApplicationId);
        }

      /// <summary>
      /// NaN precision is never green and always red; a precision between the two thresholds is
      /// neither green nor red, and such a position is still accepted.
      /// </summary>
      private bool PrecisionIsGreen(Position pos)
        {
        return !double.IsNaN(pos.HPrecision) && pos.HPrecision <= goodPrecisionThreshold;
        }

      private bool PrecisionIsRed(Position pos)
        {
        return double.IsNaN(pos.HPrecision) || pos.HPrecision >= badPrecisionThreshold;
        }

      /// <summary>
      /// A higher solution rank wins; on a tie the smaller HPrecision wins. Red positions,
      /// including those with NaN precision, are rejected before this is called, so both values
      /// here are real numbers.
      /// </summary>
      private bool PositionIsBetter(Position newPos, Position oldPos)
        {
        int newpo = SolutionTypePreferenceOrder(newPos);
        int oldpo = SolutionTypePreferenceOrder(oldPos);
        if (newpo > oldpo) return true;
        if (newpo < oldpo) return false;
        // they are equal -> use horizontal accuracy
        return newPos.HPrecision < oldPos.HPrecision;
        }


      /// <summary>
      /// return value greater is better
      /// </summary>
      /// <param name="pos"></param>
      /// <returns></returns>
      private int SolutionTypePreferenceOrder(Position pos)
        {
        // Unknown and any unlisted value fall through to the final return of 1, the same rank as
        // None. Example: Fixed and OtfFixed rank 5 and RtkFloat ranks 4, so a float result that
        // follows a fixed one is never better.
        switch (pos.SolutionType)
          {
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Unknown:
            break;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Sbas:
            return 2;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.BeaconDgps:
            return 2;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Omnistar:
            return 3;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Wadgps:
            return 3;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RtkFloat:
            return 4;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Fixed:
            return 5;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.OtfFixed:
            return 5;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.Itra:
            return 4;
          case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.None:
            return 1;
          }
        return 1;
        }

      public string AppID()
        {
        return instance.CallingApplicationId;
        }

      /// <summary>
      /// The first accepted position creates an averager and becomes the best; PositionIsBetter
      /// then returns false for it against itself, and it is added below as a match.
      /// </summary>
      public void ProcessPosition(Position pos)
        {
        lock (this)
          {
          if (PrecisionIsRed(pos)) return;
          if (bestSinglePosition == null)
            {
            averager = new SmartPositionAverager(instance);
            bestSinglePosition = pos;
            }

          // Example: the best is RtkFloat (rank 4) and a Fixed (rank 5) arrives; it is better and
          // its rank differs, so averaging restarts from it. A RtkFloat with lower HPrecision and
          // the same green state replaces the best one but keeps the averager.
          if (PositionIsBetter(pos, bestSinglePosition))
            {
            if (SolutionTypePreferenceOrder(bestSinglePosition) != SolutionTypePreferenceOrder(pos) ||
                PrecisionIsGreen(bestSinglePosition) != PrecisionIsGreen(pos))
              {
              LOG.I($@"New averager old={Format.SolutionType(bestSinglePosition)} new= {Format.SolutionType(pos)}");
              averager = new SmartPositionAverager(instance);
              }
            bestSinglePosition = pos;
            }

          // Only positions that match the best one in rank and green state are averaged; a
          // lower-rank position passes the filter and adds nothing, but the UI is still refreshed.
          if (SolutionTypePreferenceOrder(bestSinglePosition) == SolutionTypePreferenceOrder(pos) &&
              PrecisionIsGreen(bestSinglePosition) == PrecisionIsGreen(pos))
            {
            LOG.I(@"Add Position to averager");
            averager.AddPosition(pos);
            }
          UpdateUIData();
          }
        }

      /// <summary>
      /// Example: a Height of 102.5 and an AntennaHeight of 2.0 give 100.5.
      /// </summary>
      internal double HeightAtGround(Position result)
        {
        if (double.IsNaN(result.Height)) return double.NaN;
        if (double.IsNaN(parent.AntennaHeight)) return double.NaN; // no pole height specified -> don't know height 
        return result.Height - parent.AntennaHeight;
        }

      internal double ElevationAtGround(Position result)
        {
        if (double.IsNaN(result.Elevation)) return double.NaN;
        if (double.IsNaN(parent.AntennaHeight)) return double.NaN; // no pole height specified -> don't know height 
        return result.Elevation - parent.AntennaHeight;
        }

      /// <summary>
      /// Null until a position has been accepted; after that, the averaged position rather than the
      /// best single one.
      /// </summary>
      public Position BestSoFar(bool log)
        {
        if (bestSinglePosition == null) return null;
        bool onlyGrey = false;
        return averager.GetAveragePosition(onlyGrey);
        }

      /// <summary>
      /// Recompute dependency properties for UI-binding
      /// </summary>
      private void UpdateUIData()
        {
        if (averager == null)
          {
          parent.PointCount = 0;
          parent.Latitude = "";
          parent.Longitude = "";
          parent.HeightAtGround = "";
          parent.ElevationAtGround = "";
          parent.HorizontalPrecision = "";
          parent.VerticalPrecision = "";
          parent.CanFinishOrReset = false;
          }
        else
          {
          Position bestSoFar = BestSoFar(false);
          // A precision limit below 0.01 on the account switches coordinate and distance
          // formatting to high precision.
          bool highPrecision = instance.AppModel.CurrentUserAccount.GetPrecisionLimit(instance.CallingApplicationId) < 0.01;
          string unit = instance.DistanceUnit;
          var h = HeightAtGround(bestSoFar);
          // If the ground height can't be computed, the raw height is shown without the antenna
          // height subtracted.
          if (double.IsNaN(h))
            parent.HeightAtGround = Format.ToDistance(bestSoFar.Height, highPrecision, true, unit);
          else
            parent.HeightAtGround = Format.ToDistance(h, highPrecision, true, unit);
          parent.ElevationAtGround = Format.ToDistance(this.ElevationAtGround(bestSoFar), highPrecision, true, unit);
          parent.PointCount = averager.PositionCount();
          parent.Latitude = Format.ToLatitude(bestSoFar.Latitude, highPrecision);
          parent.Longitude = Format.ToLongitude(bestSoFar.Longitude, highPrecision);
          parent.HorizontalPrecision = Format.ToAccuracy(bestSoFar.HPrecision, unit);
          parent.VerticalPrecision = Format.ToAccuracy(bestSoFar.VPrecision, unit);
          // Finish and reset become available once at least one position has been averaged.
          parent.CanFinishOrReset = averager.PositionCount() > 0;
          }
        }

      public void Cleanup()
        {
        if (CancelActivityOnCleanup)
          {
          instance.CancelActivity();
          }

        }

      }
    }
  }
