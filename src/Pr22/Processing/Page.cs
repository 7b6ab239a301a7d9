namespace Pr22.Processing {
using System;
using System.Collections.Generic;
using Imaging;
using Task;
using Util;

  /// <summary>Represents information about the scanned sheets in a document.</summary>
  public class Page:IDisposable {
    private readonly Prins.gxModule ApiHandle;
    private readonly int PageNumber;
    internal Variant ImageList;
    private bool Disposed;

    internal Page(Prins.gxModule handle, int pageNum, Variant imageList) {
      ApiHandle=handle;
      PageNumber=pageNum;
      // Ref takes a hold on the list. Exactly one Leave releases it, in Dispose, in the finalizer
      // or in Del.
      ImageList=imageList.Ref();
    }

    //// <summary>Disposes instance of the class releasing all reserved resources.</summary>
    public void Dispose() {
      // The Disposed flag is checked under the lock, so every call after the first does nothing.
      lock(this) {
	if(!Disposed) {
	  ImageList.Leave();
	  Disposed=true;
	  GC.SuppressFinalize(this);
	}
      }
    }

    ~Page() {

      // Exceptions are swallowed because an exception leaving a finalizer ends the process.
      try {
	if (!Disposed) {
	  ImageList.Leave();
	  Disposed=true;
	}
      }      
      catch(Exception) {}
    }

    //// <summary>Deletes all images for the given light from the Page.</summary>
    public Page Del(Imaging.Light light) {
      // Images of the other lights are copied into a new list before the old list is released and
      // replaced.
      Variant img=new Variant((int)VariantId.ImageList,Variant.ListT.List);

      for(int i=0;i<ImageList.NItems;i++)
		if(ImageList[i].GetChild((int)VariantId.Light,0).ToInt()!=(int)light)
		  img.AddListItem(ImageList[i]);

      ImageList.Leave();
      ImageList=img;
      return this;
    }

    //// <summary>Selects an Image for a given Light.</summary>
    public DocImage Select(Imaging.Light light) {
      int i=0;

      for(;i<ImageList.NItems;i++)
		if(ImageList[i].GetChild((int)VariantId.Light,0).ToInt()==(int)light)
		  break;

      // With no match, the loop leaves i equal to NItems.
      if(ImageList.NItems<=i) throw new Exceptions.EntryNotFound("[pr22] (light)");

      return new DocImage(ApiHandle,ImageList[i],PageNumber);
    }

    //// <summary>Selects an Image by its index.</summary>
    public DocImage SelectByIndex(int index) {

      if(ImageList.NItems>index)
		return new DocImage(ApiHandle,ImageList[index],PageNumber);

      throw new Exceptions.DataOutOfRange("[pr22] (index)");
    }

    ////<summary>Performes analysis on the Image contained in the Page.</summary>
    public Document Analyze(EngineTask task) {
      Prins.PR_PARM_PRAPI_ANALYZE a=new Prins.PR_PARM_PRAPI_ANALYZE();
      a.Page=ImageList._variant;

      // Each field code takes four bytes, so three fields give 12 bytes. The block is freed in
      // finally even when Call throws.
      a.Task=System.Runtime.InteropServices.Marshal.AllocHGlobal(task.Fields.Count*4);
      try {
	for(int i=0;i<task.Fields.Count;i++)
	  System.Runtime.InteropServices.Marshal.WriteInt32(a.Task,i*4,task.Fields[i]);

	a.Tasklen=task.Fields.Count;
	a=(Prins.PR_PARM_PRAPI_ANALYZE)ApiHandle.Call((int)Prins.ApiCallCodes.Analyze,a);
      }
      finally {
	System.Runtime.InteropServices.Marshal.FreeHGlobal(a.Task);
      }

      return new Document(ApiHandle,new Variant(a.Doc));
    }
  }
} 
