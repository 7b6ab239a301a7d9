namespace Pr22 {
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using ECardHandling;
using Imaging;
using Prins;
using Processing;
using Util;
using Exceptions;

  /// <summary>The root-class that represents an eCard reader.</summary>
  public class ECardReader: IDisposable {

    ///<summary>Contains information about the eCard reader.</summary>
    public class Information: IDisposable {
      private readonly Variant Info;
      private string _Name;
      private bool Disposed;

      internal Information(string name, Variant info) {
	_Name=name;
	Info=info;
      }

      /// <summary>Returns the market in which the device is sold.</summary>
      public HWType HwType {
	get {
	  return((HWType)Info.ToInt());
	}
      }
      
      internal string ReaderName {
	  get {
	      return _Name;
	  }
      }
       
      //// <summary>Disposes instance of the class releasing all reserved resources.</summary>
      public void Dispose() {
	lock(this) {
		if(!Disposed) {
			Info.Leave();
			Disposed=true;
			GC.SuppressFinalize(this);
		}
	}
      }

      ~Information() {
	try {
	  Info.Leave();
	} 
	catch(Exception) {}
      }



		/// <summary>Returns the version number of a subcomponent.
		/// <para>If the given component is not supported, '-' is returned.</para>  
		/// </summary>
	public string GetVersion(char component) {
		// Any General exception, including one for an unsupported component, yields "-".
		try { return Info.GetChild((int)VariantId.Version, 0).GetListItem(VariantPos.ById(component)).ToString(); }
		catch (Pr22.Exceptions.General)  { return "-"; }
	}
    }


    Information _Info;
    /// <summary> Returns informatio object about the reader</summary>
    public Information Info {
      get {
	return _Info;
      }
    }

		//// <summary>Disposes instance of the class releasing all reserved resources.</summary>
    public void Dispose() {
      lock(this) {
	if(!Disposed) {
	  if(_Info!=null) _Info.Dispose();
	  if(CertMgr!=null) CertMgr.Dispose();

	  Disposed=true;
	  GC.SuppressFinalize(this);
	}
      }
    }

    ~ECardReader() {

      try {
	if (_Info != null) _Info.Dispose();
      } 
      catch(Exception) {}
    }



    /// <summary>Returns a string representing the ECardReader-Instance.</summary>
    public override string ToString() {
      return(_Info.ReaderName);
    }

    private bool Disposed;
    private readonly gxModule ApiHandle;
    private bool Opened;
    internal ECardReader(gxModule handle, string devName, Variant info) {
      _Info=new Information(devName,info);
      ApiHandle=handle;
      // The reader counts as open from construction, so Open does nothing until Close has run.
      Opened=true;
      cards=new List<string>();
    }

    /// <summary>
    /// This holds the IDs from the last GetCards, and ConnectCard indexes into it. Until GetCards
    /// runs, ConnectCard always returns null.
    /// </summary>
    private List<string> cards;
    /// <summary>Returns a list of ID of all cards in the reader.</summary>
    public List<string> GetCards() {
      PR_PARM_PRRFID_GETREADERCARDLIST ret=new PR_PARM_PRRFID_GETREADERCARDLIST();
      SysString rn=new SysString(_Info.ReaderName);
      ret.Reader=rn;
      ret.Cards=IntPtr.Zero;
      ret.NCards=0;

      try { ret=(PR_PARM_PRRFID_GETREADERCARDLIST)ApiHandle.Call((int)ApiCallCodes.GetReaderCardList,ret); }
      finally { rn.Dispose(); }

      // The cache is cleared only after a successful call, so a failing call leaves the old list.
      cards.Clear();
      List<string> lst=new List<string>();
      for(int i=0;i<ret.NCards;i++) {
		// Entries are pointer-sized. On a 64-bit process the second entry is at offset 8.
		IntPtr card=Marshal.ReadIntPtr(ret.Cards,i*IntPtr.Size);
		string id=SysString.ReadString(card);
		lst.Add(id);
		cards.Add(id);
      }
      GX_PARM_GLOBALREALLOC relPar=new GX_PARM_GLOBALREALLOC();
      relPar.Buffer=ret.Cards; relPar.Size=0;
      GX_CALL.CallDirect(268566528,relPar);

      return lst;
    }

    /// <summary> Connects to an eCard and returns an instance of the related class.
    /// <para>@param 'cardNo' indexes the card to connect to in the list returned by ECardReader.GetCards.</para>
    /// </summary>
    public ECard ConnectCard(int cardNo) {
      // An index at or above the count returns null. A negative index makes the list indexer
      // throw.
      if(cardNo>=cards.Count) return null;
      ECard ret=new ECard(ApiHandle,cards[cardNo]);

      PR_PARM_PRAPI_RFIDCARD conpar=new PR_PARM_PRAPI_RFIDCARD();
      using(SysString card=new SysString(ret.Serial))
		{
		  conpar.Card=card;
		  ApiHandle.Call((int)ApiCallCodes.ConnectRfidCard,conpar);
		}
      return ret;
    }

    ///<summary>Opens a connection to the card reader (if required).</summary>
    public void Open() {
      if(Opened) return;
      PR_PARM_PRRFID_OPEN_DEVICE op=new PR_PARM_PRRFID_OPEN_DEVICE();
      using(SysString rn=new SysString(_Info.ReaderName))
		{
		  op.Device=rn;
		  op.Devinfo=IntPtr.Zero;
		  ApiHandle.Call((int)ApiCallCodes.OpenCardReader,op);
		}
      Opened=true;
    }

    ///<summary>Closes the connection to the card reader.</summary>
    public void Close() {
      // If the handle is invalid, this returns and Opened keeps its value.
      if(!Opened || !ApiHandle.IsValid()) return;
      PR_PARM_PRRFID_OPEN_DEVICE op=new PR_PARM_PRRFID_OPEN_DEVICE();
      using(SysString rn=new SysString(_Info.ReaderName))
		{
		  op.Device=rn;
		  op.Devinfo=IntPtr.Zero;
		  ApiHandle.Call((int)ApiCallCodes.CloseCardReader,op);
		}
      Opened=false;
    }

	private Certificates CertMgr;
	/// <summary>Returns the certificate manager.</summary>
	public Certificates CertificateManager {
		get {
			if(CertMgr==null) CertMgr=new Certificates(ApiHandle,Certificates.Scope.CardReader,_Info.ReaderName);
			return CertMgr;
			}
	  }

	internal DocumentReaderDevice prapi;
	/// <summary>Start reading an eCard file.</summary>
    public Task.TaskControl StartRead(ECard card, Task.ECardTask task) {
      PR_PARM_PRAPI_GETFILE_START ret=new PR_PARM_PRAPI_GETFILE_START();
      ret.ReqId=0;
      ret.Card=card.lowserial;

      string fidstring="";
      // The string is the upper-cased auth level, then one token per file, each followed by a
      // space. A negative id gets a "-" prefix.
      fidstring+=task.AuthLevel.ToString().ToUpperInvariant()+" ";

      foreach (int fileid in task.Files) {
		if (fileid <  0) fidstring += "-";
		// The mask keeps the id non-negative. Under unchecked arithmetic int.MinValue negates to
		// itself and masks to 0.
		File fid = new File(fileid < 0 ? -fileid & int.MaxValue : fileid);
		// Ids below 10000 use File's string form, and larger ones use the plain number.
		if (fid.Id < 10000) fidstring += fid.ToString() + " ";
		else fidstring += fid.Id.ToString() + " ";
		}

      ApiHandle.SetProperty("rfid/selected_files",fidstring.ToUpperInvariant());
      
      // The file list travels through the rfid/selected_files property. That property and
      // CardforRfThread must be set before GetFileStart.
      ret.FileId=-2;
	  prapi.CardforRfThread=card;
      ret=(PR_PARM_PRAPI_GETFILE_START) ApiHandle.Call((int)ApiCallCodes.GetFileStart,ret);
      return new Task.TaskControl(ApiHandle,ret.ReqId);
    }
  }
}
