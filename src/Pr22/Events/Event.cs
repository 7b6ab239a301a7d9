/*
 * Lists the internal event kinds, numbered from zero in declaration order, so their order gives
 * their values.
 */
namespace Pr22.Events {
  internal enum Event { 
  UVLedWarming, ScanFinished, ImageScanned, ScanStarted,
  NoImageInfo, PreviewCaptured, PresenceDetection, Button,
  Power, Connection, DocFrameFound, FingerPositioning,
  AuthBegin, AuthWaitForInput, AuthFinished, ReadBegin,
  ReadFinished, FileChecked, DeviceUpdate }
}
