using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.OleDb;
using System.Windows;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Win32.Storage
{
	/// <summary>
	/// Implements IOleStream functionality over System.IO.Stream
	/// </summary>
	public class OleStream : Stream
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OleStream"/> class.
		/// </summary>
		public OleStream( )
		{
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="OleStream"/> supports reading.
		/// </summary>
		/// <value><c>true</c> if marked as readable; otherwise, <c>false</c>.</value>
		public override bool CanRead
		{
			get { return true; }
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
		/// </summary>
		/// <value></value>
		/// <returns>true if the stream supports seeking; otherwise, false.
		/// </returns>
		public override bool CanSeek
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can write.
		/// </summary>
		/// <value><c>true</c> if this instance can write; otherwise, <c>false</c>.</value>
		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// When overridden in a derived class, gets the length in bytes of the stream.
		/// </summary>
		/// <value></value>
		/// <returns>A long value representing the length of the stream in bytes.
		///   </returns>
		public override long Length
		{
			get 
			{
				System.Runtime.InteropServices.ComTypes.STATSTG sts;
				COMStream.Stat(out sts, (int)NativeMethods.ULBehavior.STATFLAG_NONAME);

				return sts.cbSize;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets or sets the position within the current stream.
		/// </summary>
		/// <value></value>
		/// <returns>The current position within the stream.
		///   </returns>
		public override long Position
		{
			get
			{
				// Retrieve the current position.
				long curPos = Seek(0L, SeekOrigin.Current);
				return curPos;
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Gets or sets the COM stream.
		/// </summary>
		/// <value>The COM stream.</value>
		protected IStream COMStream { get; set; }

		#region OleStream wrapper specific methods
		/// <summary>
		/// Read <paramref name="count"/> bytes from OLE stream.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <param name="bytesread">The byte that were read.</param>
		/// <returns>Byte array with size <paramref name="count"/></returns>
		public byte[] Read(int count, out int bytesread)
		{
			byte[] buffer = new byte[count];
			bytesread = 0;

			unsafe
			{
				int i = 0;

				int* pCB = &i;
				COMStream.Read(buffer, count, new IntPtr(pCB));

				bytesread = i;
			}

			return buffer;
		}

		/// <summary>
		/// Read to <paramref name="buffer"/> until end of ple or <paramref name="count"/> or size of buffer is reached
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="count">The count.</param>
		/// <returns>bytes read</returns>
		public int Read(byte[] buffer, int count)
		{
            if (count == -1 || count > buffer.GetLength(0))
            {
                count = buffer.GetLength(0);
            }

			int result = 0;
			unsafe
			{
				int i = 100;

				int* pCB = &i;
				COMStream.Read(buffer, count, new IntPtr(pCB));

				result = i;
			}
            
            return result;
		}

		/// <summary>
		/// Write buffer to OLE stream
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <returns>Bytes written</returns>
		public int Write(byte[] buffer)
		{
			unsafe
			{
				int i;

				int* pCB = &i;
				COMStream.Write(buffer, buffer.Length, new IntPtr(pCB));

				return i;
			}
		}

		/// <summary>
		/// Write <paramref name="count"/> bytes in <paramref name="buffer"/> to OLE stream.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="count">The count.</param>
		/// <returns>Bytes written</returns>
		public int Write(byte[] buffer, int count)
		{
			unsafe
			{
				int result;

				int* pCB = &result;
				COMStream.Write(buffer, count, new IntPtr(pCB));

				return result;
			}
		}

		/// <summary>
		/// Changes the current position of this stream object.
		/// </summary>
		/// <param name="offset">The displacement to be added to <paramref name="seekOrigin"/>.</param>
		/// <param name="seekOrigin">The seek origin.</param>
		/// <returns>The new position of the stream</returns>
		public override long Seek(long offset, SeekOrigin seekOrigin)
		{
			unsafe
			{
				long result = 0;

				long* pSeekPos = &result;
				switch (seekOrigin)
				{
					case SeekOrigin.End:
						COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_END, new IntPtr(pSeekPos));
						break;
					case SeekOrigin.Begin:
						COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_SET, new IntPtr(pSeekPos));
						break;
					case SeekOrigin.Current:
						COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, new IntPtr(pSeekPos));
						break;
				}

				return result;
			}
		}

		#endregion

		/// <summary>
		/// Establishes the Stream to wrap an OLE/COM IStream
		/// </summary>
		/// <param name="comStream">The OLE/COM stream.</param>
		public void AttachTo(IStream comStream)
		{
			COMStream = comStream;
		}

		/// <summary>
		/// Reads the a 2 Byte Integer from the OLE Stream
		/// </summary>
		/// <returns></returns>
		public short ReadI2()
		{
			byte[] buffer = new byte[2];
			Read(buffer, 2);
			return BitConverter.ToInt16(buffer, 0);
		}

		/// <summary>
		/// Read a bool (as byte 0 - false. Otherwise true.)
		/// </summary>
		/// <returns></returns>
		public bool ReadBool()
		{
			byte[] buffer = new byte[2];
			Read(buffer, 2);
			return BitConverter.ToBoolean(buffer, 0);
		}

		/// <summary>
		/// Reads an 8 Byte Float from the OLE Stream
		/// </summary>
		/// <returns></returns>
		public double ReadR8()
		{
			byte[] buffer = new byte[8];

			Read(buffer, 8);

			double value = BitConverter.ToDouble(buffer, 0);

			return value;
		}

		/// <summary>
		/// Reads a GUID of an OLE serializable object as is saved by OLE 2
		/// and returns the string representation of the GUID. IStream.Read is used to retrieve the GUID bytes.
		/// </summary>
		/// <returns>The GUID as string; null if all GUID bytes are zero</returns>
		public string ReadCLSID()
		{
			//Read bytes
			byte[] clsid = new byte[16];
			Read(clsid, 16);

			bool isEmpty = true;
			for (int i = 0; isEmpty && i < 16; i++)
			{
				isEmpty = clsid[i] == 0;
			}

			Guid guid = new Guid(clsid);
			if (!isEmpty)
			{
				return guid.ToString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Read a serialized via OLE canonical stream and create the teh appropriate object for it
		/// </summary>
		/// <returns>object if object serialized; otherwis NULL</returns>
		public object ReadSerializedObject()
		{
			string strGuid = ReadCLSID();

			object obj = null;
			if (strGuid == null)
			{
				return obj;
			}

			Type t = Type.GetTypeFromCLSID(new Guid(strGuid));

			NativeMethods.IPersistStream persistInterface = null;
			try
			{
				obj = Activator.CreateInstance(t);
				persistInterface = obj as NativeMethods.IPersistStream;
			}
				catch
			{}

			long before = 0;
			long end = 0;
			if (persistInterface != null)
			{
				unsafe
				{
					long* pCurrentPosition = &before;
						// Retrieve the current position
					COMStream.Seek(0, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, new IntPtr(pCurrentPosition));

					persistInterface.Load(COMStream);

						// determine position after load
					pCurrentPosition = &end;
					COMStream.Seek(0, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, new IntPtr(pCurrentPosition));
				}
			}
			return obj;		
		}

		/// <summary>
		/// Read a 4 Byte Integer from the Stream
		/// </summary>
		/// <returns></returns>
		public int ReadI4()
		{
			int value;
			byte[] buffer = new byte[4];

			Read(buffer, 4);
			value = BitConverter.ToInt32(buffer, 0);

			return value;
		}

		/// <summary>
		/// Read an unsigned 4 Byte Integer from the Ole Stream
		/// </summary>
		/// <returns></returns>
		public uint ReadUI4()
		{
			byte[] buffer = new byte[4];

			Read(buffer, 4);
			uint value = BitConverter.ToUInt32(buffer, 0);

			return value;
		}


		/// <summary>
		/// Write 2-byte integer to OLE stream
		/// </summary>
		/// <param name="i2">The i2.</param>
		/// <returns>written bytes</returns>
		public int WriteI2(short i2)
		{
			return Write(BitConverter.GetBytes(i2));
		}

		/// <summary>
		/// Write as byte to OLE stream
		/// </summary>
		/// <param name="b">The b.</param>
		/// <returns>written bytes</returns>
		public int WriteBool(bool b)
		{
			short crit2 = b ? (short)-1 : (short)0;
			return Write(BitConverter.GetBytes(crit2));
		}

		/// <summary>
		/// Write an 8-byte floatpoint value to OLE stream
		/// </summary>
		/// <param name="d">The d.</param>
		/// <returns>written bytes</returns>
		public int WriteR8(double d)
		{
			return Write(BitConverter.GetBytes(d));
		}

		/// <summary>
		/// Write a GUID to the OLE stream as required for OLE serializable object.
		/// </summary>
		/// <param name="guid">The unique identifier.</param>
		/// <returns>Written bytes</returns>
		public int WriteCLSID(Guid guid)
		{
			return Write(guid.ToByteArray());
		}

		/// <summary>
		/// Write a 4-byte integer to OLE stream.
		/// </summary>
		/// <param name="i4">The i4.</param>
		/// <returns>written bytes</returns>
		public int WriteI4(int i4)
		{
			return Write(BitConverter.GetBytes(i4));
		}

		/// <summary>
		/// Writes the OLE serialized object.
		/// </summary>
		/// <param name="obj">The Object to write. Should implement IOleSerializable and typically IGetPersistenceGuid</param>
		/// <returns>Number of bytes written</returns>
		public int WriteObject(object obj)
		{
			IGetPersistenceGuid getPersistenceGuiIntf = obj as IGetPersistenceGuid;

			Guid guid;
			if (getPersistenceGuiIntf != null)
			{
				guid = getPersistenceGuiIntf.GetGuid();
			}
			else
			{
				guid = Guid.Empty;
			}

			int result = 0;

			result += WriteCLSID(guid);

			IOleSerializable oleSerializable = obj as IOleSerializable;
			if (oleSerializable != null)
			{
				oleSerializable.WriteToOleStream(this, null);
			}

			return result;
		}


		/// <summary>
		/// Read an integer token from the stream
		/// </summary>
		/// <returns></returns>
		public int ReadIntegerToken()
		{
			int result = 0;

			short token = ReadI2();

            string s;
			switch (token)
			{
			case (short)VARTYPE.VT_BSTR:
                s = ReadBSTR();
                try
                {
                    int.TryParse(s, out result);
                }
                catch
                {
                    result = 0;
                }
                break;
			case (short)VARTYPE.VT_EMPTY:
				result = 0;
                break;
			case (short)VARTYPE.VT_I4:
				result = ReadI4();
                break;
			case (short)VARTYPE.VT_BOOL:
				result = ReadBool() ? -1 : 0;
                break;
			case (short)VARTYPE.VT_R8:
			case (short)VARTYPE.VT_DATE:
				result = (int)ReadR8();
                break;
			case (short)VARTYPE.VT_DISPATCH:
			case (short)VARTYPE.VT_UNKNOWN:
				ReadSerializedObject();
				result = 0;
                break;
			case (short)VARTYPE.VT_I2:
				result = ReadI2();
                break;
			case (short)VARTYPE.VT_NULL:
				result = ReadI2();
                break;
			default:
				throw new InvalidCastException("Unexpected VARTYPE");
			}

			return result;
		}

		/// <summary>
		/// Read a double token from the stream
		/// </summary>
		/// <returns>The next double value in the stream or the equivalent value to null</returns>
		public double ReadR8Token()
		{
			double result = 0;

			short token = ReadI2();
            string s;
			switch (token)
			{
			case (short)VARTYPE.VT_BSTR:
                s = ReadBSTR();
                try
                {
                    double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result);
                }
                catch
                {
                    result = 0;
                }
				break;
			case (short)VARTYPE.VT_EMPTY:
				result = 0;
                break;
			case (short)VARTYPE.VT_I4:
				result = ReadI4();
                break;
			case (short)VARTYPE.VT_BOOL:
				result = ReadBool() ? 1 : 0;
                break;
			case (short)VARTYPE.VT_R8:
			case (short)VARTYPE.VT_DATE:
				result = ReadR8();
                break;
			case (short)VARTYPE.VT_DISPATCH:
			case (short)VARTYPE.VT_UNKNOWN:
				ReadSerializedObject();
				result = 0;
                break;
			case (short)VARTYPE.VT_I2:
				result = ReadI2();
                break;
			case (short)VARTYPE.VT_NULL:
				result = ReadI2();
                break;
			default:
				throw new InvalidCastException("ReadR8Token: Unexepected VARTYPE");
			}

			return result;
		}

		/// <summary>
		/// Read a string token form the stream.
		/// </summary>
		/// <returns>Next string token as string</returns>
		public string ReadStringToken()
		{
			string result = null;

			short token = ReadI2();

			switch (token)
			{
			case (short)VARTYPE.VT_BSTR:
				result = ReadBSTR();
				break;
			case (short)VARTYPE.VT_I4:
				result = ReadI4().ToString();
				break;
			case (short)VARTYPE.VT_I2:
				result = ReadI2().ToString();
				break;
			case (short)VARTYPE.VT_BOOL:
				result = ReadBool().ToString();
				break;
			case (short)VARTYPE.VT_EMPTY:
				break;
			default:
				throw new InvalidCastException("Unexepected VARTYPE");

			}

            return result;
		}

		/// <summary>
		/// Read the next byte array token from the stream.
		/// </summary>
		/// <returns></returns>
		public byte[] ReadBinaryToken()
		{
			return (byte[])ReadObjectToken();
		}

		/// <summary>
		/// Read next token as an arbitrary object
		/// </summary>
		/// <returns></returns>
		public object ReadObjectToken()
		{
			long rowsetCLSIDSize = 0;
			object obj = null;

			short token = ReadI2();
			switch(token)
			{
			case (short)VARTYPE.VT_BSTR:
				obj = ReadBSTR();
				break;
			case (short)VARTYPE.VT_UI4:
				obj = ReadUI4();
				break;
			case (short)VARTYPE.VT_I4:
				rowsetCLSIDSize = ReadI4();
				obj = rowsetCLSIDSize;
				break;
			case (short)VARTYPE.VT_I2:
				token = ReadI2();
				obj = token;
				break;
			case (short)VARTYPE.VT_DATE:
				DateTime asDate = DateTime.FromOADate(ReadR8());
				obj = asDate;
				break;
			case (short)VARTYPE.VT_R8:
				obj = ReadR8();
				break;
			case (short)VARTYPE.VT_BOOL:
				obj = ReadBool();
				break;
			case (short)VARTYPE.VT_STORED_OBJECT:
				obj = ReadBSTR();
				break;
			case (short)VARTYPE.VT_BLOB_OBJECT:
				rowsetCLSIDSize = ReadI4();
				int read;
				byte[] rowsetCLSID = Read((int)rowsetCLSIDSize, out read);
				obj = rowsetCLSID;
				break;
			case (short)VARTYPE.VT_EMPTY:
				obj = null;
				break;
			case (short)VARTYPE.VT_UNKNOWN:
			case (short)VARTYPE.VT_DISPATCH:
				obj = ReadSerializedObject();
				break;

			default:
				throw new InvalidCastException("Unexepected VARTYPE");
			}

			return obj;
		}


		/// <summary>
		/// Writes the object token (the supported types are String/Int32/Double/DateTime)
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns></returns>
		public int WriteObjectToken(object obj)
		{
			int result = 0;

			if (obj == null)
			{
				result = WriteEmptyToken();
			}
			else if (obj is string)
			{
				result = WriteStringToken((string)obj);
			}
			else if (obj is int)
			{
				result = WriteIntegerToken((int)obj);
			}
			else if (obj is long)
			{
				result = WriteIntegerToken((int)((long)obj));
			}
			else if (obj is double)
			{
				result = WriteDoubleToken((double)obj);
			}
			else if (obj is DateTime)
			{
				result = WriteDateTimeToken((DateTime)obj);
			}
			else
			{
				result = WriteEmptyToken();
			}

			return result;
		}

		/// <summary>
		/// Reads the object token or the serialized object if refobj is not null. (the supported types are String/Int32/Double/DateTime if refobj is null)
		/// </summary>
		/// <param name="refobj">The refobj.</param>
		/// <param name="stgParent">The STG parent.</param>
		/// <returns></returns>
		public object ReadObjectToken(object refobj, OleStorage stgParent)
		{
			object result = refobj;
			IOleSerializable refoleser = null;
			if (refobj != null)
			{
				refoleser = refobj as IOleSerializable;
			}

			short token = ReadI2();

			switch (token)
			{
			case (short)VARTYPE.VT_DISPATCH:
			case (short)VARTYPE.VT_UNKNOWN:
				string strCLSID = ReadCLSID();
				if (strCLSID != null)
				{
					if (refoleser != null)
					{
						refoleser.ReadFromOleStream(this, null);
					}
					else
					{
						throw new NotSupportedException("No creation of serialized objects");
					}
				}

				break;
			case (short)VARTYPE.VT_STORED_OBJECT:
				string storageName = ReadBSTR();

				using (OleStorage childStorage = stgParent.OpenChildStorage(storageName))
				{
					using (OleStream childStream = childStorage.OpenChildStream("contents"))
					{
						if (refoleser != null)
						{
							refoleser.ReadFromOleStream(childStream, childStorage);
						}
						else
						{
							throw new NotSupportedException("No creation of serialized objects");
						}
					}
				}

				break;
			default:
				throw new InvalidCastException("Unexepected VARTYPE");
			}

			return result;
		}

		/// <summary>
		/// Writes the integer token.
		/// </summary>
		/// <param name="i4">The i4.</param>
		/// <returns>written bytes</returns>
		public int WriteIntegerToken(int i4)
		{
			int result = WriteI2((short)VARTYPE.VT_I4);
			result += WriteI4(i4);

			return result;
		}

		/// <summary>
		/// Writes the R8 token.
		/// </summary>
		/// <param name="r8">The r8.</param>
		/// <returns>written bytes</returns>
		public int WriteDoubleToken(double r8)
		{
			int result = WriteI2((short)VARTYPE.VT_R8);
			result += WriteR8(r8);

			return result;
		}

		/// <summary>
		/// Writes a bool token.
		/// </summary>
		/// <param name="b">if set to <c>true</c> [b].</param>
		/// <returns>The bytes written</returns>
		public int WriteBoolToken(bool b)
		{
			int result = WriteI2((short)VARTYPE.VT_BOOL);
			result += WriteBool(b);

			return result;
		}

		/// <summary>
		/// Writes a string token.
		/// </summary>
		/// <param name="s">The string to write.</param>
		/// <returns>Bytes written</returns>
		public int WriteStringToken(string s)
		{
			int result;
			if (string.IsNullOrEmpty(s))
			{
				result = WriteI2((short)VARTYPE.VT_EMPTY);
			}
			else
			{
				result = WriteI2((short)VARTYPE.VT_BSTR);
				result += WriteBSTR(s);
			}

			return result;
		}

		/// <summary>
		/// Writes the object NULL token.
		/// </summary>
		/// <returns></returns>
		public int WriteObjectNULLToken()
		{
			int result = WriteI2((short)VARTYPE.VT_UNKNOWN);
			result += WriteCLSID(Guid.Empty);
			return result;
		}

		/// <summary>
		/// Writes a data as blob
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="count">The count.</param>
		/// <returns>bytes written</returns>
		public int WriteBinaryToken(byte[] data, int count)
		{
			int result = WriteI2((short)VARTYPE.VT_BLOB_OBJECT);
			result += this.WriteI4(count);
			result += this.Write(data, count);
			return result;
		}

		public int WriteEmptyToken()
		{
			int result = this.WriteI2((short)VARTYPE.VT_EMPTY);

			return result;
		}
		
		/// <summary>
		/// Writes the stored object token.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public int WriteStoredObjectToken(string name)
		{
			int result = this.WriteI2((short)VARTYPE.VT_STORED_OBJECT);
			result += this.WriteBSTR(name);
			return result;
		}

		/// <summary>
		/// Writes the date time token.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <returns></returns>
		public int WriteDateTimeToken(DateTime date)
		{
			int result = WriteI2((short)VARTYPE.VT_DATE);
			double asR8 = date.ToOADate();
			result += this.WriteR8(asR8);
			return result;
		}

		/// <summary>
		/// Writes the streamed object token (no storage).
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="guid">The unique identifier.</param>
		/// <returns></returns>
		public int WriteStreamedObjectToken(object obj, Guid guid)
		{
			int result = WriteI2((short)VARTYPE.VT_UNKNOWN);
			result += WriteCLSID(guid);
			IOleSerializable oSer = obj as IOleSerializable;
			if (oSer != null)
			{
				oSer.WriteToOleStream(this, null);
			}

			return result;
		}


		/// <summary>
		/// Writes the stored object token.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="name">The name.</param>
		/// <param name="parentStorage">The parent storage.</param>
		/// <returns></returns>
		public int WriteStoredObjectToken(object obj, string name, OleStorage parentStorage)
		{
			IOleSerializable oSer = obj as IOleSerializable;
			int result = WriteI2((short)VARTYPE.VT_STORED_OBJECT);
			result += WriteBSTR(name);
			OleStorage childStorage = parentStorage.CreateChildStorage(name);
			IGetPersistenceGuid getPersistenceGuiIntf = obj as IGetPersistenceGuid;
			if (getPersistenceGuiIntf != null)
			{
				Guid guid = getPersistenceGuiIntf.GetGuid();
				childStorage.WriteClassStg(guid);
			}

			OleStream childStream = childStorage.CreateChildStream("Contents");

			if (oSer != null)
			{
				result += oSer.WriteToOleStream(childStream, childStorage);
			}

			childStream.Close();
			childStorage.Close();

			return result;
		}

		/// <summary>
		/// See <see cref="T:System.IO.Stream.Close"/> for more details.
		/// </summary>
		/// <remarks>
		/// Closes the COM part of the stream. 
		/// </remarks>
		public override void Close()
		{
			if (COMStream != null)
			{
				Marshal.ReleaseComObject(COMStream);
			}
			COMStream = null;
		}

		/// <summary>
		/// See <see cref="M:System.IO.Stream.Flush"/> for details.
		/// </summary>
		/// <remarks>
		/// Flushes the data written to <see cref="T:System.IO.Stream"/> object to the COM stream.
		/// </remarks>
		public override void Flush()
		{
			// The method is equivalent to calling the IStream.Commit method on an IStream interface pointer to the stream.
			COMStream.Commit(0);
		}

		/// <summary>
		/// See <see cref="M:System.IO.Stream.SetLength"/> for details.
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes.</param>
		/// <remarks>
		/// This method is not supported by the <see cref="OleStream"/> class. 
		/// </remarks>
		public override void SetLength(long value)
		{
			throw new NotSupportedException("Olestream does not support SetLength");
		}

		/// <summary>
		/// See <see cref="M:System.IO.Stream.Write"/> for details.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream. </param>
		/// <param name="offset">The current stream. Please note the <paramref name="offset"/> parameter is not supported and has to be zero.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (offset != 0)
				throw new NotSupportedException("Olestream does not support offset<>0");

			Write(buffer, count);
		}


		/// <summary>
		/// See <see cref="M:System.IO.Stream.Read"/> for details.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream. Please note the <paramref name="offset"/> parameter is not supported and has to be zero.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (offset != 0)
				throw new NotSupportedException("Olestream does not support offset<>0");
			return Read(buffer, count);
		}


		#region Dispose()
		/// <summary>
		/// See <see cref="M:System.IO.Stream.Dispose(bool)"/> for more details.
		/// </summary>
		/// <param name="disposing">When <c>true</c>, releases all resources used by the <see cref="OleStream"/> object; when <c>false</c> releases unmanaged resources when called by destructor. </param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
		#region BSTR
		private string ReadBSTR()
		{
			long bytesToRead = ReadI4();
			byte[] buffer = new byte[bytesToRead];

			Read(buffer, (int)bytesToRead);

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < bytesToRead - 2; i += 2)
			{
				sb.Append((char)(short)(buffer[i] + buffer[i + 1] * 256));
			}

			string result = sb.ToString();

			return result;
		}

		/// <summary>
		/// Write a 4-byte length and then the UNICODE string into stream.
		/// </summary>
		/// <param name="s">The string.</param>
		/// <returns></returns>
		private int WriteBSTR(string s)
		{
			int result;
			if (string.IsNullOrEmpty(s))
			{
				result = WriteI4(2);
			}
			else
			{
				result = WriteI4(s.Length * 2 + 2);
				char[] chars = s.ToCharArray();

				byte[] buffer = new byte[s.Length * 2 + 2];

				unsafe
				{
					fixed (byte* pb = &buffer[0])
					{
						for (int i = 0; i < s.Length; i++)
						{
							short* ps = (short*)(pb);
							ps[i] = (short)chars[i];
						}
					}
				}

				result += Write(buffer);
			}

			return result;
		}
		#endregion

	}
}
