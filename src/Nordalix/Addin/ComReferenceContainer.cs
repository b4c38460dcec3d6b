/*
 * Holds process-wide COM references in two places: per-key caches, each created on the first
 * AddRef for its key, and one shared singleton list kept apart from every cache. Remove() empties
 * the caches. Only Terminate also releases the singletons, so they outlive both per-key and bulk
 * cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Nordalix.Addin {
	
	/// <summary>
	/// Static container holding the COM reference caches and the singleton references.
	/// </summary>
	internal static class ComReferenceContainer {
		
		/// <summary>
		/// The key is the key used to address the cache.
		/// </summary>
		private static Dictionary<string, ComReferenceCache> m_pCaches;
		private static ArrayList m_pSingletons;
		
		/// <summary>
		/// Methods used by ComReferences to store the references.
		/// </summary>
		public static void AddRef(string sKey, object pObject, bool bNonVolatile) {
			
			// A cache is created for the key even when pObject is not a COM object; that cache
			// then stays empty.
			if (pObject != null) {
				if (m_pCaches == null) {
					m_pCaches = new Dictionary<string, ComReferenceCache>();
				}
				
				if (!m_pCaches.ContainsKey(sKey)) {
					m_pCaches.Add(sKey, new ComReferenceCache());
				}
				
				m_pCaches[sKey].AddRef(pObject, bNonVolatile);
			}
		}
		
		/// <summary>
		/// Each singleton is stored once and returned unchanged, so the call can wrap an
		/// expression.
		/// </summary>
		public static object AddRef(object pObject) {
			
			if (pObject != null && Marshal.IsComObject(pObject)) {
				if (m_pSingletons == null) {
					m_pSingletons = new ArrayList();
				}
				
				if (!m_pSingletons.Contains(pObject)) {
					m_pSingletons.Add(pObject);
				}
			}
			
			return pObject;
		}
		
		public static void Release(string sKey, bool bNonVolatiles) {
			
			if (m_pCaches != null && m_pCaches.ContainsKey(sKey)) {
				m_pCaches[sKey].Release(bNonVolatiles);
			}
		}
		
		/// <summary>
		/// Stops tracking the object in that key's cache without releasing it; an unknown key does
		/// nothing.
		/// </summary>
		public static void Release(string sKey, object pObject) {
			
			if (m_pCaches != null && m_pCaches.ContainsKey(sKey)) {
				m_pCaches[sKey].Release(pObject);
			}
		}
		
		public static void Remove(string sKey) {
			
			if (m_pCaches != null) {
				if (m_pCaches.ContainsKey(sKey)) {
					m_pCaches[sKey].Release(true);
					m_pCaches.Remove(sKey);
				}
			}
		}
		
		
		/// <summary>
		/// Releases the volatile and non-volatile references of every key, then drops all caches;
		/// the singleton list is left as it is.
		/// </summary>
		public static void Remove() {
			
			if (m_pCaches != null && m_pCaches.Count > 0) {
				foreach (string sKey in m_pCaches.Keys) {
					m_pCaches[sKey].Release(true);
				}
				m_pCaches.Clear();
			}
		}
		
		public static void Terminate() {
			
			Remove();
			
			if (m_pSingletons != null && m_pSingletons.Count > 0) {
				foreach (object pObject in m_pSingletons) {
					Marshal.ReleaseComObject(pObject);
				}
				
				m_pSingletons.Clear();
			}
		}
	}
}
