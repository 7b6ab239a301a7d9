/*
 * Wraps one connected eCard, identified by its serial string, and sends every operation through
 * the shared module handle. Each operation fills a parameter struct, calls the module with an API
 * code and reads back the struct it returns. Lists and file contents arrive in native buffers;
 * they are copied into managed values, then the buffer is passed to a zero-size realloc call.
 * Authentication runs in steps: GetNextAuthentication names the next process, and Authenticate
 * performs it. The InitTerminal step stores reference data that GetAuthReferenceData returns. Card
 * information and the certificate manager are created on first use and released by Dispose or the
 * finalizer.
 */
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

  //// <summary>A root-class that represents an eCard.</summary>
  public class ECard: IDisposable {
    private readonly gxModule ApiHandle;
    /// <summary>
    /// Native form of Serial, set into the Card field of each parameter struct; Dispose and the
    /// finalizer free it.
    /// </summary>
    internal SysString lowserial;
    /// <summary>
    /// When set, Disconnect returns without calling the module.
    /// </summary>
    internal bool isMS;
    private bool Disposed;

	
    //// <summary>An ID to the eCard.</summary>
    public readonly string Serial="";

    internal ECard(gxModule handle, string serialNo) {
      ApiHandle=handle;
      Serial=serialNo;
      lowserial=new SysString(serialNo);
      Disposed=false;
	  // Starts empty, so GetAuthReferenceData returns an empty BinData rather than null before any
	  // InitTerminal step.
	  this.AuthData=new BinData();
    }

    /// <summary>
    /// Runs only if Dispose was not called, because Dispose suppresses finalization; exceptions are
    /// swallowed since a finalizer must not throw.
    /// </summary>
    ~ECard() {
      try {
	lowserial.Dispose();
	if(CertMgr!=null)
	    CertMgr.Dispose();

	if(_Info!=null)
	    _Info.Dispose();

      } 
      catch(Exception) {}
    }

    //// <summary>Returns reference data for next authentication.</summary>
    public BinData GetAuthReferenceData() {
      return AuthData;
    }

	//// <summary>Disposes instance of the class releasing all reserved resources.</summary>
    public void Dispose() {
      // The lock and the Disposed flag make a second Dispose call a no-op.
      lock(this) {
				if(!Disposed) {
					lowserial.Dispose();
	
					if(CertMgr!=null)
						CertMgr.Dispose();

					if(_Info!=null)
						_Info.Dispose();					

					Disposed=true;
					GC.SuppressFinalize(this);
				}
      }
    }
    Information _Info;
    /// <summary>Returns information about the eCard.</summary>
    public Information Info {
      get {
	// Created on first access; every access then refreshes it, so the returned object reflects the
	// latest query.
	if(_Info==null)
	  _Info=new Information(ApiHandle,Serial);

	_Info.Refresh();

	return _Info;
      }
    }

    /// <summary>Disconnect eCard. Only required for local card readers.</summary>
    public void Disconnect() {
      if(isMS) return;
      PR_PARM_PRAPI_RFIDCARD c=new PR_PARM_PRAPI_RFIDCARD();
      c.Card=lowserial;
      ApiHandle.Call((int)ApiCallCodes.DisconnectRfidCard,c);
    }

    ///<summary>A list of applications with enumerable content.</summary>
    public List<Application> Applications {
      get {
	List<Application> lst=new List<Application>();

	PR_PARM_PRAPI_GET_APPLICATIONS ret=new PR_PARM_PRAPI_GET_APPLICATIONS();
	ret.Card=lowserial;
	// Count and pointer start empty for the module to fill; each entry is then read as a 32-bit
	// value at a 4-byte step, e.g. nApps=2 reads offsets 0 and 4.
	ret.nApps=0;
	ret.Apps=IntPtr.Zero;

	ret=(PR_PARM_PRAPI_GET_APPLICATIONS)ApiHandle.Call((int)ApiCallCodes.GetApplications,ret);
	for(int i=0;i<ret.nApps;i++)
	  lst.Add((Application)Marshal.ReadInt32(ret.Apps,(i*4)));
				
	// The ids are already copied into lst, so the native buffer can be handed back with size 0;
	// reading must come before this call.
	GX_PARM_GLOBALREALLOC relPar=new GX_PARM_GLOBALREALLOC();
	relPar.Buffer=ret.Apps; relPar.Size=0;
	GX_CALL.CallDirect(268566528,relPar);
      		
	return lst;
      }
    }

    
    ///<summary>A list of files with enumerable content.</summary>
    public List<File> Files {
      get {
	List<File> lst=new List<File>();

	PR_PARM_PRAPI_GET_FILES ret=new PR_PARM_PRAPI_GET_FILES();
	ret.Card=lowserial;
	ret.nFiles=0;
	ret.Files=IntPtr.Zero;

	ret=(PR_PARM_PRAPI_GET_FILES)ApiHandle.Call((int)ApiCallCodes.GetFileList,ret);
	// Same layout as Applications: one 32-bit id per 4 bytes, each wrapped in a File.
	for(int i=0;i<ret.nFiles;i++)
	  lst.Add(new File(Marshal.ReadInt32(ret.Files,(i*4))));
				
	GX_PARM_GLOBALREALLOC relPar=new GX_PARM_GLOBALREALLOC();
	relPar.Buffer=ret.Files; relPar.Size=0;
	GX_CALL.CallDirect(268566528,relPar);
      		
	return lst;
      }
    }

    ///<summary>Returns the contents of a file if authenticated.</summary>
    public BinData GetFile(File fileId) {
      PR_PARM_PRAPI_GETRFIDFILE ret=new PR_PARM_PRAPI_GETRFIDFILE();
      ret.Card=lowserial;
      ret.Data=IntPtr.Zero;
      ret.SData=0;
      ret.FileId=fileId.Id;

      ret=(PR_PARM_PRAPI_GETRFIDFILE)ApiHandle.Call((int)ApiCallCodes.GetRfidFile,ret);

      // A zero-size result gives an empty array and skips the copy; the BinData is named serial,
      // colon, id, e.g. serial S and id 30 give "S:30".
      byte[] data=new byte[ret.SData];
      if(ret.SData!=0)
		  Marshal.Copy(ret.Data,data,0,ret.SData);
				
      GX_PARM_GLOBALREALLOC relPar=new GX_PARM_GLOBALREALLOC();
      relPar.Buffer=ret.Data; relPar.Size=0;
      GX_CALL.CallDirect(268566528,relPar);

      return new BinData(data,Serial+":"+fileId.Id.ToString());
    }

    /// <summary>Checks the hash of the last read file.</summary>
    public bool CheckHash(File fileId) {
      PR_PARM_PRAPI_CHECKRFIDFILEHASH par=new PR_PARM_PRAPI_CHECKRFIDFILEHASH();
      par.Card=lowserial;
      par.FileId=fileId.Id;
      // Any General exception from the module is reported as false; other exception types
      // propagate.
      try {ApiHandle.Call((int)ApiCallCodes.CheckFileHash,par); }
      catch(Exceptions.General) { return false; }
      return true;
    }

    //// <summary>Returns next authentication process.</summary>
    public AuthProcess GetNextAuthentication(bool forceNext) {
      PR_PARM_PRAPI_GETNEXTAUTHENTICATION ret=new PR_PARM_PRAPI_GETNEXTAUTHENTICATION();
      ret.Card=lowserial;
      ret.ForceNext=forceNext ? 1 : 0;
      
      ret=(PR_PARM_PRAPI_GETNEXTAUTHENTICATION)ApiHandle.Call((int)ApiCallCodes.GetNextAuth,ret);

      // The returned process code is cast directly to AuthProcess, so the enum order must match
      // the module's numbering.
      return (AuthProcess)ret.ProcessName;
    }

    /// <summary>
    /// Performs an authenticaion.
    /// <para>@param 'authentication' defines the authentication level to perform.</para>
    /// <para>@param 'additionalData' specifies additional data needed to perform the given authentication.</para>
    /// </summary>
    public void Authenticate(AuthProcess authentication, BinData additionalData, int selector) {
      // InitTerminal ignores additionalData and selector; it only fetches reference data from the
      // module and stores it in AuthData.
      if(authentication==AuthProcess.InitTerminal) {
		PR_PARM_PRAPI_TA ret=new PR_PARM_PRAPI_TA();
		ret.Card=lowserial; ret.Data=IntPtr.Zero; ret.Sdata=0;

		ret=(PR_PARM_PRAPI_TA)ApiHandle.Call((int)ApiCallCodes.InitTerminalAuth,ret);

		byte[] data=new byte[ret.Sdata];
		// The data is copied before the native buffer is handed back.
		Marshal.Copy(ret.Data,data,0,ret.Sdata);
      		
		GX_PARM_GLOBALREALLOC relPar=new GX_PARM_GLOBALREALLOC();
		relPar.Buffer=ret.Data; relPar.Size=0;
		GX_CALL.CallDirect(268566528,relPar);
      		
		AuthData=new BinData(data);
		return;
      }
      
      PR_PARM_PRAPI_DOAUTHENTICATION par=new PR_PARM_PRAPI_DOAUTHENTICATION();
      par.Card=lowserial;
      par.ProcessName=(int)authentication;
      // The selector is passed through as the password type.
      par.PasswordType=selector;
      SysString addData= new SysString();

      // For CompleteTerminal, the raw bytes are copied into a native block, and Lines holds the
      // byte count.
      if(authentication==AuthProcess.CompleteTerminal) {
		  par.Lines=additionalData.ToByteArray().Length;
		  par.AuthData=Marshal.AllocHGlobal(par.Lines);
		  Marshal.Copy(additionalData.ToByteArray(),0,par.AuthData,par.Lines);
	}
      else {
       	// Other processes send the data as one native string; the block holds a single pointer to
       	// it and Lines is 1. Null or empty data sends the empty SysString.
       	if(additionalData!=null && additionalData.RawData.Length>0)
		  addData=new SysString(additionalData.ToString());

		par.Lines=1;
		par.AuthData=Marshal.AllocHGlobal(IntPtr.Size);
		Marshal.WriteIntPtr(par.AuthData,addData.indata);
      }
      try {
		ApiHandle.Call((int)ApiCallCodes.DoAuth,par);
      }
      finally {
		// The pointer block and the string are freed whether the call succeeds or throws.
		Marshal.FreeHGlobal(par.AuthData);
		addData.Dispose();
      }
    }

	private Certificates CertMgr;
	/// <summary>Returns the certificate manager.</summary>
	public Certificates CertificateManager {
		get {
			// Created once and scoped to this card's serial.
			if(CertMgr==null) CertMgr=new Certificates(ApiHandle,Certificates.Scope.Card,Serial);
			return CertMgr;
			}
	  }

	/// <summary>File representation conversion.</summary>
	public File ConvertFileId(File file) {
		PR_PARM_PRAPI_CONVERTFID fidconv=new PR_PARM_PRAPI_CONVERTFID();
		fidconv.Card=lowserial;
		fidconv.fid=file.Id;
	
		fidconv=(PR_PARM_PRAPI_CONVERTFID)ApiHandle.Call((int)ApiCallCodes.ConvertFid, fidconv);
      
		// The argument is unchanged; the converted id comes back as a new File.
		return new File(fidconv.fid);
    }

    private BinData AuthData;

    /// <summary>Returns ePass document resulting from the last authentication.</summary>
    public Document GetAuthResult() {
      PR_PARM_PRAPI_GETAUTHRESULT par=new PR_PARM_PRAPI_GETAUTHRESULT();
      par.card=this.lowserial;

      par=(PR_PARM_PRAPI_GETAUTHRESULT)ApiHandle.Call((int)ApiCallCodes.GetAuthResult,par);

      // The returned Document holds the result variant and releases it in its own Dispose.
      return new Document(ApiHandle, new Variant(par.doc));
    }

	/// <summary>Contains information about an eCard and it's reader.</summary>
    public class Information: IDisposable {
      private readonly gxModule ApiHandle;
      private readonly string CardSerial;
      private Variant Info;
      private bool Disposed;

      public Variant ToVariant() {
	return Info;
      }

      internal Information(gxModule handle, string card) {
	ApiHandle=handle;
	CardSerial=card;
	// Queries the module at once, so Info is set before any property is read.
	Refresh();
      }


      ~Information() {
	try {
	  if(Info!=null)
	      Info.Leave();

	} 
	catch(Exception) {}
      }

		//// <summary>Disposes instance of the class releasing all reserved resources.</summary>
      public void Dispose() {
	lock(this) {
				if(!Disposed) {
					if(Info!=null) Info.Leave();
	
					Disposed=true;
					GC.SuppressFinalize(this);
				}
	}
      }
      
      internal void Refresh() {
	PR_PARM_PRAPI_GETRFIDCARDINFO ret=new PR_PARM_PRAPI_GETRFIDCARDINFO();

	// The native serial string exists only for the duration of the call.
	using(SysString ser=new SysString(this.CardSerial)) 	{
	  ret.Card=ser;
	  ret=(PR_PARM_PRAPI_GETRFIDCARDINFO)ApiHandle.Call((int)ApiCallCodes.GetRfidCardInfo,ret);
	}

	// The previous variant is released before it is replaced, so only one is held at a time.
	if(Info!=null) Info.Leave();
	Info=new Variant(ret.CardInfo);
      }

      /// <summary>The type of the eCard.</summary>
      public string CardType {
	get {
	  // Reads the first child with the CardType id as text.
	  return(Info.GetChild((int)VariantId.CardType,0).ToString());
	}
      }
    }
  }
}
