/*
 * Gives each instance its own GUID key into ComReferenceContainer, so a handler's COM objects can
 * be released as a group without touching those of other handlers. The typed overloads return
 * their argument, so a call can wrap an expression. AddRef files the object as volatile and
 * AddRefNV as non-volatile. LDE.Class and LDE.Database go instead to the shared singleton list,
 * which this class never releases. Nothing is released until Release or Terminate is called.
 */
using System;

namespace Nordalix.Addin {
	
	///<summary>
	/// Actual implementation of the interface. This class
	/// is instantiated by each object (handler) and kept
	/// locally.
	///</summary>
	internal class ComReferences {
		
		///<summary>
		/// Utilizing GUID to ensure that there is always a unique
		/// relation for the generation of the references.
		///</summary>
		private string m_sKey = "";
		
		///<summary>
		/// Brief constructor of the class. Assigns a unique
		/// id using GUID.
		///</summary>
		public ComReferences() {
			// A fresh GUID for each instance keeps two instances from sharing one cache; the key
			// stays fixed for the instance's life.
			m_sKey = Guid.NewGuid().ToString();
		}
		
		/// <summary>
		/// Unlike the other overloads, this one ignores m_sKey. The object joins the singleton
		/// list, is stored only once however often it is added, and is released only by
		/// ComReferenceContainer.Terminate.
		/// </summary>
		public LDE.Class AddRef(LDE.Class pObject) {
			
			return (LDE.Class)ComReferenceContainer.AddRef(pObject);
		}
		
		public LDE.Database AddRef(LDE.Database pObject) {
			
			return (LDE.Database)ComReferenceContainer.AddRef(pObject);
		}
		
		/// <summary>
		/// Volatile: released by the next Release(false) or Release(true) on this instance, or by
		/// Terminate.
		/// </summary>
		public Lime.Explorer AddRef(Lime.Explorer pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		/// <summary>
		/// Non-volatile: survives Release(false) and is released only by Release(true), Terminate,
		/// or the container's Remove or Terminate.
		/// </summary>
		public Lime.Explorer AddRefNV(Lime.Explorer pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public Lime.ExplorerItem AddRef(Lime.ExplorerItem pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public Lime.ExplorerItem AddRefNV(Lime.ExplorerItem pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public Lime.ExplorerItems AddRef(Lime.ExplorerItems pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public Lime.ExplorerItems AddRefNV(Lime.ExplorerItems pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Field AddRef(LDE.Field pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Field AddRefNV(LDE.Field pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Fields AddRef(LDE.Fields pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Fields AddRefNV(LDE.Fields pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Filter AddRef(LDE.Filter pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Filter AddRefNV(LDE.Filter pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Filters AddRef(LDE.Filters pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Filters AddRefNV(LDE.Filters pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		/// <summary>
		/// Overload resolution picks the typed overloads above when the static type matches; this
		/// one takes the rest. Non-COM values are returned but not tracked.
		/// </summary>
		public object AddRef(object pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public object AddRefNV(object pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Option AddRef(LDE.Option pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Option AddRefNV(LDE.Option pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Options AddRef(LDE.Options pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Options AddRefNV(LDE.Options pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Pool AddRef(LDE.Pool pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Pool AddRefNV(LDE.Pool pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Record AddRef(LDE.Record pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Record AddRefNV(LDE.Record pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Records AddRef(LDE.Records pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Records AddRefNV(LDE.Records pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.ReportContext AddRef(LDE.ReportContext pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.ReportContext AddRefNV(LDE.ReportContext pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.Settings AddRef(LDE.Settings pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.Settings AddRefNV(LDE.Settings pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.User AddRef(LDE.User pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.User AddRefNV(LDE.User pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.View AddRef(LDE.View pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.View AddRefNV(LDE.View pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		public LDE.ViewItem AddRef(LDE.ViewItem pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, false);
			return pValue;
		}
		
		public LDE.ViewItem AddRefNV(LDE.ViewItem pValue) {
			
			ComReferenceContainer.AddRef(m_sKey, pValue, true);
			return pValue;
		}
		
		/// <summary>
		/// Creates the object through the host application stored by LimeInterop.Initialize and
		/// tracks the result as volatile. If no application is set, the call throws before anything
		/// is tracked.
		/// </summary>
		public object CreateObject(string sProgId) {
			
			object pObject = LimeInterop.Application.CreateObject(sProgId);
			ComReferenceContainer.AddRef(m_sKey, pObject, false);
			return pObject;
		}
		
		/// <summary>
		/// Works like CreateObject, but tracks the object as non-volatile, so it outlives
		/// Release(false).
		/// </summary>
		public object CreateObjectNV(string sProgId) {
			
			object pObject = LimeInterop.Application.CreateObject(sProgId);
			ComReferenceContainer.AddRef(m_sKey, pObject, true);
			return pObject;
		}
		
		/// <summary>
		/// Volatile references under this key are always released; pass true to release the
		/// non-volatiles as well. The cache stays registered for reuse.
		/// </summary>
		public void Release(bool bNonVolatiles) {
			
			ComReferenceContainer.Release(m_sKey, bNonVolatiles);
		}
		
		/// <summary>
		/// Stops tracking the object under this key without calling ReleaseComObject, so the caller
		/// then owns its release.
		/// </summary>
		public void Release(object pObject) {
			
			ComReferenceContainer.Release(m_sKey, pObject);
		}
		
		/// <summary>
		/// Releases everything under this key and removes the cache; a later AddRef on this
		/// instance creates a new cache under the same key.
		/// </summary>
		public void Terminate() {
			
			ComReferenceContainer.Remove(m_sKey);
		}
	}
}
