/*
 * Tracks COM objects in two lists, volatile and non-volatile, and frees them with
 * Marshal.ReleaseComObject. Every bulk release frees the volatiles, and the non-volatiles only
 * when asked.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Nordalix.Addin {
	
	internal class ComReferenceCache {
		
		private ArrayList m_pNonVolatiles;
		private ArrayList m_pVolatiles;
		
		public ComReferenceCache() {
			m_pNonVolatiles = new ArrayList();
			m_pVolatiles = new ArrayList();
		}
		
		/// <summary>
		/// Null and non-COM objects are skipped. There is no duplicate check, so an object added
		/// twice is stored twice and released twice.
		/// </summary>
		public void AddRef(object pObject, bool bNonVolatile) {
			
			if (pObject != null) {
				if (Marshal.IsComObject(pObject)) {
					if (bNonVolatile) {
						m_pNonVolatiles.Add(pObject);
					}
					else {
						m_pVolatiles.Add(pObject);
					}
				}
			}
		}
		
		public void Release(bool bNonVolatiles) {
			
			this.Release(m_pVolatiles);
			
			if (bNonVolatiles) {
				this.Release(m_pNonVolatiles);
			}
		}
		
		/// <summary>
		/// Stops tracking one occurrence, checking non-volatiles first; the object is not passed to
		/// ReleaseComObject.
		/// </summary>
		public void Release(object pObject) {
			
			if (m_pNonVolatiles.Contains(pObject)) {
				m_pNonVolatiles.Remove(pObject);
			}
			else if(m_pVolatiles.Contains(pObject)) {
				m_pVolatiles.Remove(pObject);
			}
		}
		
		protected void Release(ArrayList pArray) {
			
			if (pArray != null && pArray.Count > 0) {
				foreach (object pObject in pArray) {
					Marshal.ReleaseComObject(pObject);
				}
				
				pArray.Clear();
			}
		}
	}
}
