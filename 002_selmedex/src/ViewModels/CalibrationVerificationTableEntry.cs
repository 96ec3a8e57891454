/*
 * Row model for a calibration and verification results table. It holds the test number, the
 * progress percentage and the outcome, and raises PropertyChanged for each of them so that bound
 * views refresh. Setting Outcome also picks the result image URI.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Selmedex.Enumerations;

namespace Selmedex.ViewModels
{
  /// <summary>
  /// This is the table entry for Calibration and Locator Verification results table
  /// </summary>
  public class CalibrationVerificationTableEntry : INotifyPropertyChanged
  {
    private int testNumber;
    private int progressPercentage;
    private CalibrationVerificationOutcome outcome;
    /// <summary>
    /// Overwritten during construction, because the constructor sets the outcome image, so this
    /// initial value is never visible after construction.
    /// </summary>
    private Uri resultImage = new Uri("Images/pass.png", UriKind.Relative);

    public CalibrationVerificationTableEntry(int testNumber, int progressPercentage, CalibrationVerificationOutcome outcome)
    {
      TestNumber = testNumber;
      ProgressPercentage = progressPercentage;
      Outcome = outcome;
      // The Outcome setter has already chosen the image; calling this again picks the same URI.
      UpdateResultImage();
    }

    /// <summary>
    /// Null when nothing is subscribed, which is why every setter checks it before raising the
    /// event.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public int TestNumber
    {
      get
      {
        return testNumber;
      }

      set
      {
        testNumber = value;
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("TestNumber"));
      }
    }

    public int ProgressPercentage
    {
      get
      {
        return progressPercentage;
      }

      set
      {
        progressPercentage = value;
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ProgressPercentage"));
      }
    }

    public CalibrationVerificationOutcome Outcome
    {
      get
      {
        return outcome;
      }

      set
      {
        outcome = value;
        // The image is updated first, so the ResultImage notification is raised before the Outcome
        // notification.
        UpdateResultImage();
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Outcome"));
      }
    }

    public Uri ResultImage
    {
      get
      {
        return resultImage;
      }

      set
      {
        resultImage = value;
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ResultImage"));
      }
    }

    /// <summary>
    /// PASS and FAIL get their own icons; NONE and any other value get the question-mark icon.
    /// </summary>
    private void UpdateResultImage()
    {
      switch (outcome)
      {
        case CalibrationVerificationOutcome.FAIL:
          ResultImage = new Uri("../Icons/48px/fail.png", UriKind.Relative);
          break;
        case CalibrationVerificationOutcome.PASS:
          ResultImage = new Uri("../Icons/48px/pass.png", UriKind.Relative);
          break;
        case CalibrationVerificationOutcome.NONE:
        default:
          ResultImage = new Uri("../Icons/48px/Question.png", UriKind.Relative);
          break;
      }
    }
  }
}
