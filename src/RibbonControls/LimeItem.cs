namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	using System;
	using System.Drawing;
	using stdole;
	using LDE;

	/// <summary>
	/// Stores data about items in lime
	/// </summary>
	internal class LimeItem
	{
		#region Private members

		/// <summary>
		/// The item's name
		/// </summary>
		private string _sName;

		/// <summary>
		/// The item's local name
		/// </summary>
		private string _sLocalName;

		/// <summary>
		/// holds the name of the relation
		/// </summary>
		private string _sRelationName;

		/// <summary>
		/// The item's parent
		/// </summary>
		private LimeItem _liParent;

		/// <summary>
		/// The item's icon
		/// </summary>
		public IPictureDisp _icon;

		/// <summary>
		/// Size for adress field (only if this is one)
		/// </summary>
		private int _iHeight;

		/// <summary>
		/// The LDE field
		/// </summary>
		private LDE.Field _oField;

		/// <summary>
		/// The maximum size of the field. (0 if unknown)
		/// </summary>
		private int _nMaxFieldSize;
		#endregion

		#region Constructors / Destructors

		/// <summary>
		/// Initilizes the object with parametres
		/// </summary>
		public LimeItem(LDE.Field oField, string name, string localName, IPictureDisp icon)
		{
			this._oField = oField;
			this._sName = name;
			this._sLocalName = localName;
			this._sRelationName = "";
			this._liParent = null;
			this._icon = icon;
			this._iHeight = -1;
			this._nMaxFieldSize = 0;
		}

		/// <summary>
		/// Initilizes the object with parametres
		/// </summary>
		public LimeItem(LDE.Field oField, string name, string localName, string relationName, IPictureDisp icon)
		{
			this._oField = oField;
			this._sName = name;
			this._sLocalName = localName;
			this._sRelationName = relationName;
			this._liParent = null;
			this._icon = icon;
			this._iHeight = -1;
			this._nMaxFieldSize = 0;
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~LimeItem()
		{
		}

		/// <summary>
		/// Clean up
		/// and called from the Release object.
		/// </summary>
		public void Terminate()
		{
			this._icon = null;
			ObjectRelease.ReleaseComObject(this._oField);
			this._oField = null;
		}
		#endregion

		/// <summary>
		/// Gets and sets the maximum field size (number of bytes)
		/// </summary>
		public int MaxFieldSize
		{
			get { return this._nMaxFieldSize; }
			set { this._nMaxFieldSize = value; }
		}

		/// <summary>
		/// Gets the LDE field
		/// </summary>
		public LDE.Field getLDEField()
		{
			return this._oField;
		}

		/// <summary>
		/// Gets the name of the item
		/// </summary>
		public string getName()
		{
			return this._sName;
		}

		/// <summary>
		/// Gets the local name of the item
		/// </summary>
		public string getLocalName()
		{
			// An empty local name falls back to the internal name; a null local name is returned
			// as null.
			return this._sLocalName != string.Empty ? this._sLocalName : this._sName;
		}

		/// <summary>
		/// Gets the name of the relation
		/// </summary>
		public string getRelationName()
		{
			return this._sRelationName;
		}

		/// <summary>
		/// Sets the parent of the item
		/// </summary>
		public void setParent(LimeItem parent)
		{
			this._liParent = parent;
		}

		/// <summary>
		/// Gets the parent of the item
		/// </summary>
		public LimeItem getParent()
		{
			return this._liParent;
		}

		/// <summary>
		/// Gets the icon from the item
		/// Must be a lime icon!
		/// </summary>
		public Image getIcon()
		{
			Image image = null;

			try
			{
				// Any failure, including a null icon, returns a null image.
				image = System.Drawing.Icon.FromHandle(new IntPtr(_icon.Handle)).ToBitmap();
			}
			catch (Exception)
			{
			}

			return image;
		}

		/// <summary>
		/// Sets the height of the item
		/// </summary>
		public void setHeight(int h)
		{
			this._iHeight = h;
		}

		/// <summary>
		/// Gets the height of the item
		/// </summary>
		public int getHeight()
		{
			return this._iHeight;
		}

		/// <summary>
		/// Returns the relative depth from the main node
		/// </summary>
		public int GetDepth()
		{
			int depth = 0;

			// Counts the parent links up to the root, so the root has depth 0 and its child has
			// depth 1.
			for (LimeItem currentItem = this; currentItem.getParent() != null; currentItem = currentItem.getParent())
			{
				depth++;
			}

			return depth;
		}

		/// <summary>
		/// Generates a string that tells how to mark the field in lime (used in the template)
		/// For example "user.name" or "case.user.codes"
		/// </summary>
		public string generateFieldCode()
		{
			// make a .name of this node
			string code = this.getName();

			// get its parent
			LimeItem parentItem = this;

			// Walks up to the root and prefixes each ancestor's relation name, or its name if it
			// has none. For example, for "name" under relation "user" the code is "user.name".
			while (parentItem.getParent() != null)
			{
				parentItem = parentItem.getParent();

				// Only an empty relation name means no relation; a null relation name goes to the
				// else branch and adds "." with no text before it.
				if (parentItem.getRelationName() == string.Empty)
				{
					code = parentItem.getName() + "." + code;
				}
				else
				{
					code = parentItem.getRelationName() + "." + code;
				}
			}

			return code;
		}
	}
}
