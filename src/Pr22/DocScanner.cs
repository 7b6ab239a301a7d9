/*
 * Wraps a native document-reader module handle and turns its numbered API calls into scanning,
 * page, preview, document-loading and device-information operations. Every public method fills a
 * parameter struct, passes it through ApiHandle.Call, and reads the results back from the returned
 * copy of that struct. Before a scan, SetPageLight builds the light mask for the page, so it must
 * run ahead of Scan or StartScanning. The nested Information object is created on first use of
 * Info and cached, and DocScanner releases it on Dispose or in its finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Pr22.Processing;
using Pr22.Util;
using Pr22.Task;
using Pr22.Imaging;
using Pr22.Prins;
using Pr22.Exceptions;

namespace Pr22
{
  public class DocScanner : IDisposable
  {
    /// <summary>
    /// Shared with every Page, Document, TaskControl and Information created here, so each of them
    /// issues its calls on the same module.
    /// </summary>
    internal gxModule ApiHandle;
    /// <summary>
    /// Stays null until the Info getter first runs, and is then reused for the rest of the
    /// scanner's life.
    /// </summary>
    private Information _Info;

    private bool Disposed;

    internal DocScanner( gxModule handle )
    {
      this.ApiHandle = handle;
      this._Info = null;
    }

    /// <summary>
    /// The lock and the flag make a second Dispose do nothing. Only the cached Information is
    /// released here.
    /// </summary>
    public void Dispose()
    {
      lock (this) {
        if (!this.Disposed) {
          if (_Info != null)
            _Info.Dispose();
          this.Disposed = true;
          GC.SuppressFinalize(this);
        }
      }
    }
    /// <summary>
    /// Any exception from releasing Information is swallowed, because an exception escaping a
    /// finalizer would end the process.
    /// </summary>
    ~DocScanner()
    {
      try {
        if (_Info != null)
          _Info.Dispose();
      }
      catch (Exception) {
      }
    }

    public Information Info {
      get {
        if (this._Info == null)
          this._Info = new Information(this.ApiHandle);
        return this._Info;
      }
    }

    /// <summary>
    /// Encodes the window as (windowId + 1) &lt;&lt; 24, so window 0 becomes 0x01000000 and window
    /// -1 becomes 0.
    /// </summary>
    private int GetLightMask( int windowId, int light )
    {
      var param = new PR_PARM_PRAPI_GETLIGHTMASK();
      param.WindowId = ((windowId + 1) << 24);
      param.LightId = light;
      param = (PR_PARM_PRAPI_GETLIGHTMASK)this.ApiHandle.Call((int)ApiCallCodes.GetLightMask, param);
      return param.LightMask;
    }
    /// <summary>
    /// Builds a single 32-bit page-light word in unmanaged memory and hands it to SetPageLight. The
    /// memory is freed in finally, even when the call throws.
    /// </summary>
    private void SetPageLight( DocScannerTask param, PagePosition position )
    {
      var func = new PR_PARM_PRAPI_SETPAGELIGHT();
      func.Pages = 1;
      func.Lights = Marshal.AllocHGlobal(4);
      int mask = 0;
      try {
        // Lights are applied in list order: a positive id ORs in its mask, and a negative id
        // clears the mask of light -id from what has been built so far. With lights {2, -3}, the
        // bits of light 2 are set and then any bits shared with light 3 are cleared. A negative
        // entry placed first clears nothing, because the mask starts at 0.
        foreach (int l in param.Lights) {
          if (l < 0)
            mask &= ~this.GetLightMask(param.ObjectWindow, -l);
          else
            mask |= this.GetLightMask(param.ObjectWindow, l);
        }
        // Adds the window field in the top byte, using the same (window + 1) << 24 encoding as
        // GetLightMask.
        mask += (param.ObjectWindow + 1) << 24;
        // Current ORs in 0x30000000 and First ORs in 0x20000000. Other positions add no flag bits.
        if (position == PagePosition.Current)
          mask |= 0x30000000;
        if (position == PagePosition.First)
          mask |= 0x20000000;
        Marshal.WriteInt32(func.Lights, mask);
        this.ApiHandle.Call((int)ApiCallCodes.SetPageLight, func);
      }
      finally {
        Marshal.FreeHGlobal(func.Lights);
      }
    }

    /// <summary>
    /// Synchronous: the lights are set, the scan call returns when finished, and the page just
    /// scanned is found through the "act_page" property and fetched with GetPage.
    /// </summary>
    public Page Scan( DocScannerTask task, PagePosition pos )
    {
      this.SetPageLight(task, pos);
      this.ApiHandle.Call((int)ApiCallCodes.Scan, null);
      int pageindex = this.ApiHandle.GetIntProperty("act_page");
      return this.GetPage(pageindex);
    }

    /// <summary>
    /// Always asks for page 0 and light 0 with the Preview image type. The returned variant is
    /// disposed once RawImage has read it.
    /// </summary>
    public RawImage GetPreview()
    {
      var img = new RawImage();
      var param = new PR_PARM_PRAPI_GETIMAGE_V();
      param.Page = 0;
      param.Light = 0;
      param.Type = (int)ImageType.Preview;
      param = (PR_PARM_PRAPI_GETIMAGE_V)ApiHandle.Call((int)ApiCallCodes.GetImageV, param);
      using (var img_V = new Variant(param.Img))
        return img.FromVariant(img_V);
    }

    /// <summary>
    /// Reads the whole document root each time and picks the pageindex-th entry of its page list.
    /// An index outside that list fails in the Variant indexer.
    /// </summary>
    public Page GetPage( int pageindex )
    {
      var doc = new PR_PARM_PRAPI_GETDOCUMENTROOT_V();
      doc.Document._variant = default(IntPtr);
      doc = (PR_PARM_PRAPI_GETDOCUMENTROOT_V)this.ApiHandle.Call((int)ApiCallCodes.GetDocRootV, doc);
      var pagevar = new Variant(doc.Document).GetChild((int)VariantId.PageList, 0)[pageindex];

      return new Page(this.ApiHandle, pageindex, pagevar);
    }

    /// <summary>
    /// Asynchronous counterpart of Scan: it sets the lights the same way, starts the scan, and
    /// wraps the request id returned by the module in a TaskControl for waiting or stopping.
    /// </summary>
    public TaskControl StartScanning( DocScannerTask task, PagePosition pos )
    {
      this.SetPageLight(task, pos);
      var thread = new PR_PARM_PRAPI_SCAN_START();
      thread.ReqId = 0;
      thread = (PR_PARM_PRAPI_SCAN_START)this.ApiHandle.Call((int)ApiCallCodes.ScanStart, thread);
      return new TaskControl(this.ApiHandle, thread.ReqId);
    }
    
    /// <summary>
    /// Passes the task's process id to the module, and the TaskControl wraps the id the module
    /// returns.
    /// </summary>
    public TaskControl StartTask( FreerunTask task )
    {
      var param = new cmPROCESS();
      param.ProcessId = task.task;
      param = (cmPROCESS)this.ApiHandle.Call((int)CommonCallCodes.StartFrvTask, param);
      return new TaskControl(this.ApiHandle, param.ProcessId);
    }

    /// <summary>
    /// lastpage = 0 passed to ResetDocument; CleanUpLastPage below differs only by passing 1.
    /// </summary>
    public void CleanUpData()
    {
      PR_PARM_PRAPI_RESETDOCUMENT doc = new PR_PARM_PRAPI_RESETDOCUMENT();
      doc.lastpage = 0;
      this.ApiHandle.Call((int)ApiCallCodes.ResetDocument, doc);
    }

    public void CleanUpLastPage()
    {
      PR_PARM_PRAPI_RESETDOCUMENT doc = new PR_PARM_PRAPI_RESETDOCUMENT();
      doc.lastpage = 1;
      this.ApiHandle.Call((int)ApiCallCodes.ResetDocument, doc);
    }

    /// <summary>
    /// The byte array is copied into unmanaged memory for the call and freed afterwards, even on
    /// failure. The Document wraps the variant the module returns.
    /// </summary>
    public Document LoadDocument( BinData document )
    {
      var doc = new PR_PARM_PRAPI_LOADDOCUMENTFROMMEM();
      doc.BufLen = document.RawData.Length;
      doc.Buffer = Marshal.AllocHGlobal(doc.BufLen);
      try {
        Marshal.Copy(document.RawData, 0, doc.Buffer, doc.BufLen);
        doc = (PR_PARM_PRAPI_LOADDOCUMENTFROMMEM)this.ApiHandle.Call((int)ApiCallCodes.LoadDocumentFromMem, doc);
      }
      finally {
        Marshal.FreeHGlobal(doc.Buffer);
      }
      return new Document(this.ApiHandle, new Variant(doc.Doc));
    }

    /// <summary>
    /// Holds one device-info variant, narrowed to the item at the path given in the constructor,
    /// and answers every query from it. The only exception is IsCalibrated, which calls the module.
    /// </summary>
    public class Information : IDisposable
    {
      private readonly gxModule ApiHandle;
      private readonly Variant Info;

      private bool Disposed;

      internal Information( gxModule handle )
      {
        this.ApiHandle = handle;
        var func = new PR_PARM_PRAPI_GETDEVICEINFO();
        func.DevInfo._variant = default(IntPtr);
        func = (PR_PARM_PRAPI_GETDEVICEINFO)this.ApiHandle.Call((int)CommonCallCodes.GetDeviceInfo, func);
        this.Info = new Variant(func.DevInfo).GetItemByPath("L/V=1");
      }

      /// <summary>
      /// Leave on the variant is called at most once here. The finalizer calls it again only when
      /// Dispose was not called, since Dispose suppresses finalization.
      /// </summary>
      public void Dispose()
      {
        lock (this) {
          if (!this.Disposed) {
            this.Info.Leave();
            this.Disposed = true;
            GC.SuppressFinalize(this);
          }
        }
      }
      ~Information()
      {
        try {
          this.Info.Leave();
        }
        catch (Exception) {
        }
      }

      /// <summary>
      /// Each integer in the light child list is cast to Light, keeping the list order.
      /// </summary>
      public List<Light> GetLights()
      {
        var lights = this.Info.GetChild((int)VariantId.Light, 0).ToIntArray();
        var result = new List<Light>();
        for (int i = 0; i < lights.Length; i++)
          result.Add((Light)lights[i]);
        return result;
      }

      /// <summary>
      /// component selects the version list item by id. A General exception, such as a missing
      /// item, yields "-" instead of throwing.
      /// </summary>
      public string GetVersion( char component )
      {
        try {
          return Info.GetChild((int)VariantId.Version, 0).GetListItem(VariantPos.ById(component)).ToString();
        }
        catch (General) {
          return "-";
        }
      }

      /// <summary>
      /// -1 encodes to window id 0.
      /// </summary>
      public bool IsCalibrated()
      {
        return this.IsCalibrated(-1);
      }
      /// <summary>
      /// Only EntryNotFound means not calibrated. Any other exception from the call propagates, and
      /// a call that succeeds returns true.
      /// </summary>
      public bool IsCalibrated( int objectWindow )
      {
        var parms = new PR_PARM_PRAPI_ISCALIBRATED();
        parms.WindowId = (objectWindow + 1) << 24;
        try {
          parms = (PR_PARM_PRAPI_ISCALIBRATED)this.ApiHandle.Call((int)ApiCallCodes.IsCalibrated, parms);
        }
        catch (EntryNotFound) {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Width and height come from corner 1 and corner 3 of the frame. For example, x1 = 10 and x3
      /// = 110 give x = 10 and width = 100.
      /// </summary>
      public System.Drawing.Rectangle GetSize( int objectWindow )
      {
        var rec = this.Info.GetChild((int)VariantId.WindowList, 0)[objectWindow].ToFrame();
        return new System.Drawing.Rectangle(rec.x1, rec.y1, rec.x3 - rec.x1, rec.y3 - rec.y1);
      }

      /// <summary>
      /// Valid objectWindow values for GetSize are 0 up to this count minus one.
      /// </summary>
      public int GetWindowCount()
      {
        return this.Info.GetChild((int)VariantId.WindowList, 0).NItems;
      }
    }
  }
}
