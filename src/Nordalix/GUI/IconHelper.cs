using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace Nordalix.GUI {public static class IconHelper {
	/// <summary>
	/// ICO file header: three little-endian 16-bit fields, 6 bytes in total. wType 1 marks an icon,
	/// and wCount is the number of directory entries that follow.
	/// </summary>
	private class ICONDIR {
		public short wReserved = 0;
		public short wType = 1;
		public short wCount = 0;

		public ICONDIR() {
		}

		public ICONDIR(Stream s) {
			this.ReadFromStream(s);
		}

		public void ReadFromStream(Stream s) {

			// The reader is not disposed, because disposing it would close the caller's stream.
			BinaryReader reader = new BinaryReader(s);

			this.wReserved = reader.ReadInt16();
			this.wType = reader.ReadInt16();
			this.wCount = reader.ReadInt16();
		}

		public void WriteToStream(Stream s) {

			BinaryWriter writer = new BinaryWriter(s);

			writer.Write(this.wReserved);
			writer.Write(this.wType);
			writer.Write(this.wCount);
		}

		public int GetInStreamSize() {
			return 6;
		}
	}

	/// <summary>
	/// One directory entry: 4 single bytes, 2 shorts and 2 ints, which is 4 + 4 + 8 = 16 bytes.
	/// dwImageOffset is measured from the start of the file.
	/// </summary>
	private class ICONDIRENTRY {
		public byte bWidth;
		public byte bHeight;
		public byte bColorCount;
		public byte bReserved;
		public short wPlanes;
		public short wBitCount;
		public int dwBytesInRes;
		public int dwImageOffset;

		public ICONDIRENTRY(Stream s) {
			this.ReadFromStream(s);
		}

		/// <summary>
		/// The header is read to step past its 6 bytes, then nIndex entries are skipped. For
		/// example, index 2 starts at 6 + 2 * 16 = 38 bytes from the original position, which is
		/// then restored.
		/// </summary>
		public ICONDIRENTRY(Stream s, int nIndex) {
			long iOrigPosition = s.Position;
			new ICONDIR(s);
			s.Position += this.GetInStreamSize()*nIndex;
			this.ReadFromStream(s);
			s.Position = iOrigPosition;
		}

		public void ReadFromStream(Stream s) {

			BinaryReader reader = new BinaryReader(s);

			this.bWidth = reader.ReadByte();
			this.bHeight = reader.ReadByte();
			this.bColorCount = reader.ReadByte();
			this.bReserved = reader.ReadByte();

			this.wPlanes = reader.ReadInt16();
			this.wBitCount = reader.ReadInt16();
			this.dwBytesInRes = reader.ReadInt32();
			this.dwImageOffset = reader.ReadInt32();
		}

		public void WriteToStream(Stream s) {

			BinaryWriter writer = new BinaryWriter(s);

			writer.Write(this.bWidth);
			writer.Write(this.bHeight);
			writer.Write(this.bColorCount);
			writer.Write(this.bReserved);

			writer.Write(this.wPlanes);
			writer.Write(this.wBitCount);
			writer.Write(this.dwBytesInRes);
			writer.Write(this.dwImageOffset);
		}

		public int GetInStreamSize() {
			return 16;
		}
	}

	// ReSharper disable UnusedField.Local
	private struct ICONINFO {
	    public int fIcon;
	    public int xHotspot;
	    public int yHotspot;
	    public IntPtr hbmMask;
	    public IntPtr hbmColor;
	}
	// ReSharper restore UnusedField.Local

	/// <summary>Removes a GDI object</summary>
	[DllImport("gdi32.dll", CharSet=CharSet.Auto)]
	private static extern IntPtr DeleteObject(IntPtr hObject); 

	[DllImport("user32.dll")]
	private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

	/// <summary>
	/// Reads only the header and puts the stream position back.
	/// </summary>
	public static int GetIconFromStreamImageCount(Stream s) {

		//store the original position
		long iOrigPosition = s.Position;
		ICONDIR icoDir = new ICONDIR(s);

		//restorage of the original position for consistency
		s.Position = iOrigPosition;

		return icoDir.wCount;
	}

	public static Icon GetIconFromStreamByPreference(Stream s, int nWidth, int nHeight, int nColorDepth) {
		// Always rewinds, so the icon must start at offset 0 of a seekable stream.
		s.Position = 0;

		//count the number of images inside
		int nImageCount = GetIconFromStreamImageCount(s);

		//try to find the exact dimension
		for (int i = 0; i < nImageCount; ++i) {
			ICONDIRENTRY icoDirEntry = new ICONDIRENTRY(s, i);

			// Colour depth is bits per pixel times planes, for example 32 * 1 = 32. Width and
			// height are single bytes, so a requested size above 255 never matches here.
			if (nWidth == icoDirEntry.bWidth &&
				nHeight == icoDirEntry.bHeight &&
				nColorDepth == icoDirEntry.wBitCount*icoDirEntry.wPlanes) {

				return GetIconFromStreamByIndex(s, i);
			}
		}

		//if no image found, use standard
		return new Icon(s, nWidth, nHeight);
	}

	/// <summary>
	/// Builds a one-image ICO in memory: a 6-byte header, one 16-byte entry, then the image bytes
	/// copied from the source.
	/// </summary>
	public static Icon GetIconFromStreamByIndex(Stream s, int nIndex) {

		s.Position = 0;

		long iOrigPosition = s.Position;

		//the target stream
		Stream memoryStream = new MemoryStream();

		ICONDIR icoDir = new ICONDIR();
		icoDir.wCount = 1;				//There is just one image in it

		//add icon dir to output stream
		icoDir.WriteToStream(memoryStream);

		//create a real ico image dir entry from the original
		ICONDIRENTRY icoDirEntry = new ICONDIRENTRY(s, nIndex);

		// Kept so the image can still be found in the source after the entry is rewritten.
		long iDwImageOffsetOrigPosition = icoDirEntry.dwImageOffset;
		// The image now follows the header and the single entry, at offset 6 + 16 = 22.
		icoDirEntry.dwImageOffset = icoDir.GetInStreamSize() + icoDirEntry.GetInStreamSize();

		//add icon dir entry to output stream
		icoDirEntry.WriteToStream(memoryStream);

		//copy the image its self to the output stream
		byte[] bytImgInBytes = new byte[icoDirEntry.dwBytesInRes];

		s.Position = iOrigPosition + iDwImageOffsetOrigPosition;
		s.Read(bytImgInBytes, 0, icoDirEntry.dwBytesInRes);
		memoryStream.Write(bytImgInBytes, 0, icoDirEntry.dwBytesInRes);

		//restorage of the original position for consistency
		s.Position = iOrigPosition;

		memoryStream.Position = 0;
		return new Icon(memoryStream, icoDirEntry.bWidth, icoDirEntry.bHeight);
	}

	/// <summary>
	/// Returns a bitmap that keeps partial transparency where the icon has it. Otherwise it returns
	/// the plain ToBitmap result.
	/// </summary>
	public static Bitmap AlphaBitmapFromIcon(Icon ico) {
		//try to extract the bitmap using the image.fromhicon provided by MS
		ICONINFO IconInfo = new ICONINFO(); 

		//get the icon information
		GetIconInfo(ico.Handle, out IconInfo); 

		//create an dot net bitmap from the HBITMAP
		Bitmap bmp = Image.FromHbitmap(IconInfo.hbmColor); 

		//clean up the lib.
		DeleteObject(IconInfo.hbmColor); 
	    DeleteObject(IconInfo.hbmMask); 

		//if no alpha chanel present use the ins...
		if (Image.GetPixelFormatSize(bmp.PixelFormat) < 32) {
			bmp.Dispose();
			return ico.ToBitmap();
		}

		//now test the bitmap to find if there are non alpha pixels
		Rectangle bmpBounds = new Rectangle(0, 0, bmp.Width, bmp.Height);
		BitmapData bmpData;

		//lock the alpha pixels for reading
		bmpData = bmp.LockBits(bmpBounds, ImageLockMode.ReadOnly, bmp.PixelFormat);

		//create a new alpha bitmap and use the data lock of the original
		Bitmap AlphaBitmap = new Bitmap(bmpData.Width, bmpData.Height, bmpData.Stride, PixelFormat.Format32bppArgb, bmpData.Scan0);

		//flag if ok for alpha
		bool bIsAlphaBitmap = false; 

		//loop throu and test if alpha pixels are present
		for (int y = 0; y <= bmpData.Height - 1; y++) {

			for (int x = 0; x <= bmpData.Width -1; x++) {

				// Byte offset of pixel (x, y). With a stride of 128 (width 32), row 3, column 5
				// sits at 384 + 20 = 404.
				Color pixelColor = Color.FromArgb(Marshal.ReadInt32(bmpData.Scan0, (bmpData.Stride * y) + (4 * x)));

				//test for a non transparent pixel
				if (pixelColor.A > 0 & pixelColor.A < 255) {

					bIsAlphaBitmap = true;

					//don't loose any more time...we found a alpha pixel...
					break;
				}
			}

			if (bIsAlphaBitmap)
				break;
		}

		//free up the GDI
		bmp.UnlockBits(bmpData);

		if (bIsAlphaBitmap) {

			//the new alpha bitmap, copied before the bitmaps holding its pixels are freed
			Bitmap alphaCopy = new Bitmap(AlphaBitmap);
			AlphaBitmap.Dispose();
			bmp.Dispose();
			return alphaCopy;
		} else {

			//the bitmap toicon returns.
			AlphaBitmap.Dispose();
			bmp.Dispose();
			return ico.ToBitmap(); 
		}
	}
}}
