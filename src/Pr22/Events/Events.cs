/*
 * Declares the argument classes carried by the library's events: page, image, finger, detection,
 * preview, button, power, connection, e-card authentication, file, finger-positioning and update
 * notifications. Each class is a plain holder whose public fields are set once in its constructor
 * and read by event handlers. Several carry an ErrorCodes result so a handler can tell success
 * from failure.
 */
using System;
using Pr22.Exceptions;
using Pr22.Prins;
using Pr22.Processing;
using Pr22.Util;
using Pr22.Imaging;
using Pr22.ECardHandling;

namespace Pr22.Events
{
  /// <summary>
  /// Empty class with no members.
  /// </summary>
  internal class NamespaceDoc
  {
    public NamespaceDoc()
    {
    }
  }

  public class PageEventArgs : EventArgs
  {
    /// <summary>
    /// Index of the page the event refers to, with Status giving the outcome for that page.
    /// </summary>
    public int Page;
    public ErrorCodes Status;

    public PageEventArgs( int page, ErrorCodes status )
    {
      this.Page = page;
      this.Status = status;
    }
  }
  public class ImageEventArgs : EventArgs
  {
    public int Page;
    public Light Light;

    /// <summary>
    /// Identifies one captured image by page index and the light it was taken under.
    /// </summary>
    public ImageEventArgs( int page, Light light )
    {
      this.Page = page;
      this.Light = light;
    }
  }
  public class FingerUpdateEventArgs : EventArgs
  {
    public Imaging.FingerPosition position;

    public FingerUpdateEventArgs( Imaging.FingerPosition position )
    {
      this.position = position;
    }
  }
  public class DetectionEventArgs : EventArgs
  {
    public PresenceState State;

    public DetectionEventArgs( PresenceState state )
    {
      this.State = state;
    }
  }
  /// <summary>
  /// Carries no data; the event itself signals that a preview is available.
  /// </summary>
  public class PreviewEventArgs : EventArgs
  {
    public PreviewEventArgs()
    {
    }
  }

  // Input Device Events
  public class ButtonEventArgs : EventArgs
  {
    /// <summary>
    /// Raw integer codes passed through unchanged, with no mapping to named values.
    /// </summary>
    public int KeyCode;
    public int KeyStatus;

    public ButtonEventArgs( int keyCode, int keyStatus )
    {
      this.KeyCode = keyCode;
      this.KeyStatus = keyStatus;
    }
  }
  // Extensions Events
  public class PowerEventArgs : EventArgs
  {
    /// <summary>
    /// Both values are raw integers.
    /// </summary>
    public int State;
    public int Level;

    public PowerEventArgs( int state, int level )
    {
      this.State = state;
      this.Level = level;
    }
  }
  public class ConnectionEventArgs : EventArgs
  {
    public int DeviceNumber;

    public ConnectionEventArgs( int deviceNumber )
    {
      this.DeviceNumber = deviceNumber;
    }
  }

  public class AuthEventArgs : EventArgs
  {
    /// <summary>
    /// Names the card, the authentication step and its result together, so one handler can serve
    /// several cards.
    /// </summary>
    public ECard Card;
    public AuthProcess Authentication;
    public ErrorCodes Result;

    public AuthEventArgs( ECard card, AuthProcess authentication, ErrorCodes result )
    {
      this.Card = card;
      this.Authentication = authentication;
      this.Result = result;
    }
  }

  public class FileEventArgs : EventArgs
  {
    public ECard Card;
    /// <summary>
    /// The card file the result refers to.
    /// </summary>
    public File FileId;
    public ErrorCodes Result;

    public FileEventArgs( ECard card, File fileId, ErrorCodes result )
    {
      this.Card = card;
      this.FileId = fileId;
      this.Result = result;
    }
  }

  public class FingerEventArgs : EventArgs
  {
    public FingerPositioningFailure fingerFailureMask;

    /// <summary>
    /// Receives the raw integer mask and stores it wrapped in a FingerPositioningFailure.
    /// </summary>
    public FingerEventArgs( int mask )
    {
      this.fingerFailureMask = new FingerPositioningFailure(mask);
    }
  }

  public class UpdateEventArgs : EventArgs
  {
    /// <summary>
    /// Raw integer passed through unchanged.
    /// </summary>
    public int part;

    public UpdateEventArgs( int part )
    {
      this.part = part;
    }
  }
}
