/*
 * Reads and writes DataSet XML files, either as plain XML with an embedded schema or as an
 * RC4-style XOR stream cipher over the XML text. The constructor runs the key schedule once into
 * m_nStateTable, and each Encrypt call starts from a copy of that table, so every file is
 * processed with the same keystream from its first byte. Because XOR is its own inverse, Decrypt
 * reuses Encrypt. Data moves between the public methods and the cipher through shared fields
 * (m_sCleanFile, m_oInPut, m_sCryptedFile, m_oOutPut), so the cipher depends on which fields a
 * caller set beforehand.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

using Welririx.Core;

namespace Welririx.MetaData
{
	public class RC4Engine
	{
		/// <summary>
		/// The table holds the values 0 to 254 and every index is taken modulo this value, in both
		/// the key schedule and the keystream.
		/// </summary>
		public static long m_nStateTableLen = 255;	// state table len; do not change!
		/// <summary>
		/// Holds the raw cipher bytes from the last Encrypt call; WriteXML_FromDataSet writes this
		/// array to disk.
		/// </summary>
		private byte [] m_oOutPut = null;// encrypt/decrypt output
        /// <summary>
        /// When set, Encrypt reads it instead of encoding m_sCleanFile, then clears it so the next
        /// call goes back to the string.
        /// </summary>
        private byte[] m_oInPut = null;// encrypt/decrypt input
		private bool m_bOldEncryption = false;
        private string m_sEncryptionKey = "";
        private string m_sEncryptionKeyAscii = "";
		/// <summary>
		/// Filled once by EncryptionKey and only ever copied afterwards, so each run of the
		/// keystream starts from the same state.
		/// </summary>
		protected byte [] m_nStateTable = new byte[m_nStateTableLen];
		private string m_sCleanFile = "";
		private string m_sCryptedFile = "";

		public RC4Engine()
		{
            m_sEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
			EncryptionKey();
		}

		//This method converts the bytes to ascii characters and them makes a string value.  Likewise, m_nStateTable is initialized.
		private void EncryptionKey()
		{
			long lIndex1 = 0;//stores a byte temporarily
			Encoding oASCII = Encoding.ASCII;
			Encoding oUnicode = Encoding.Unicode;

			byte [] arrOldKey = oUnicode.GetBytes(m_sEncryptionKey);
			byte [] oLargerKeyByteArray = Encoding.Convert(oUnicode, oASCII, arrOldKey);
			
			char [] arrLargerKeyChar = new char[oASCII.GetCharCount(oLargerKeyByteArray, 0, oLargerKeyByteArray.Length)];
			oASCII.GetChars(oLargerKeyByteArray, 0, oLargerKeyByteArray.Length, arrLargerKeyChar, 0);
			m_sEncryptionKeyAscii = new string(arrLargerKeyChar);

			long nKeyLength = m_sEncryptionKey.Length;
			
			for(long nCount = 0 ; nCount < m_nStateTableLen; ++nCount)
				m_nStateTable[nCount] = (byte) nCount;

			// For example, on the first pass lIndex1 = (0 + 0 + key[0]) % 255, and that slot is
			// swapped with slot 0.
			for(long nCount = 0 ; nCount < m_nStateTableLen ; ++nCount)
			{
				// permute it using the master key
				lIndex1 = ( lIndex1 + m_nStateTable[nCount] + arrLargerKeyChar[nCount % nKeyLength] ) % m_nStateTableLen;
				
				// swap
				byte bTemp = m_nStateTable[nCount];
				m_nStateTable[nCount] = m_nStateTable[lIndex1];
				m_nStateTable[lIndex1] = bTemp;
			}
		}
		
		public Result ReadXml_ToDataSet(string sLocal, string sFilePathAndName, out DataSet oDataSet)
		{	
			// Attempts to read the XML from a local xml file, then the real one.
			Result oResult = Result.Success;
			string sFilePathAndName_Local = null;
			if(sLocal != null && sLocal.Length > 0 )
			{
				// The prefix goes just after the last backslash: "C:\data\Menu" with sLocal
				// "Local_" gives "C:\data\Local_Menu". With no backslash, index is -1, so the
				// prefix goes at the front.
				int index = sFilePathAndName.LastIndexOf("\\");
				sFilePathAndName_Local = sFilePathAndName.Substring(0, index+1) + sLocal + sFilePathAndName.Substring(index+1);
				oResult = ReadXml_ToDataSet(sFilePathAndName_Local, out oDataSet);
				// Falls back to the unprefixed file only when the local copy is missing; any other
				// result is returned as is.
				if(oResult.IsNoDataFound && sLocal != null)
				{
					oResult = ReadXml_ToDataSet(sFilePathAndName, out oDataSet);
				}
			}
			else
			{
				oResult = ReadXml_ToDataSet(sFilePathAndName, out oDataSet);
			}
			return oResult;
		}

		public Result ReadXml_ToDataSet(string sFilePathAndName, out DataSet oDataSet)
		{	
			Result oResult = Result.Success;
			oDataSet = null;
			
			// Callers pass the path without an extension.
			string sFilePathAndName_Xml = sFilePathAndName + ".xml";
			if (File.Exists(sFilePathAndName_Xml))
			{
				oDataSet = new DataSet();
				oDataSet.ReadXml(sFilePathAndName_Xml, XmlReadMode.ReadSchema); 
			}
			
			if(oResult.IsSuccess && oDataSet == null)
			{
				oResult = Result.NoDataFound;
			}
			return oResult;
		}

		public Result WriteXML_FromDataSet(DataSet oDataSet, string sFilePathAndName, bool bEncrypt)
		{
			Result oResult = Result.Success;
			
			if(bEncrypt)
			{
				string sXmlTag = "<?xml version=\"1.0\" standalone=\"yes\"?>";
				string sNewDataSet = "<NewDataSet>";
				string sXmlSchema = oDataSet.GetXmlSchema();
				sXmlSchema = sXmlSchema.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n", "");
				
				string sXml = oDataSet.GetXml();
				// The root opening tag is removed here because sNewDataSet already appears before
				// the schema.
				sXml = sXml.Replace("<NewDataSet>\r\n", "");
				// An empty DataSet serializes as a self-closing root, so it becomes a closing tag
				// to match the opening tag emitted earlier.
				sXml = sXml.Replace("<NewDataSet />", "</NewDataSet>");
				
				this.m_sCleanFile = sXmlTag + sNewDataSet + sXmlSchema + sXml;
				m_sCleanFile = m_sCleanFile.Replace('”', '"');
				m_sCleanFile = m_sCleanFile.Replace('“', '"');
                m_sCleanFile = m_sCleanFile.Replace('-', '-');
				m_sCleanFile = m_sCleanFile.Replace('’', '\'');
				m_sCleanFile = m_sCleanFile.Replace('‘', '\'');
                m_sCleanFile = m_sCleanFile.Replace('´', ' ');
				// Encrypt(true) encodes m_sCleanFile as UTF-8 here, as long as m_oInPut was left
				// empty by an earlier call.
				oResult = Encrypt(true);
				if(!oResult.IsSuccess)
				{
					oResult = new Result(31012, ResultSeverity.ERROR, "Encryption Failed");
				}
				else
				{
					FileStream fileStream = new FileStream(sFilePathAndName + ".md", FileMode.Create);
					BinaryWriter binaryWriter = new BinaryWriter(fileStream);
					binaryWriter.Write(this.m_oOutPut);
					fileStream.Flush();
					fileStream.Close();
					binaryWriter.Close();
				}
			}
			else
			{
				oDataSet.WriteXml(sFilePathAndName + ".xml", XmlWriteMode.WriteSchema);
			}
			return oResult;		
		}

		public string ConvertFromEncryptToString(string sFilePathAndName, bool OldEncrypt)
		{
			Result oResult = Result.Success;

		    int index = sFilePathAndName.LastIndexOf('\\');

            string sFilePath = sFilePathAndName.Substring(index + 1);

            if (!OldEncrypt)
            {

                FileStream inFile = new FileStream(sFilePathAndName, FileMode.Open, FileAccess.Read);
                BinaryReader Reader = new BinaryReader(inFile);

                // The whole file is loaded into m_oInPut, so Decrypt works on the raw bytes
                // instead of decoded text.
                this.m_oInPut = new byte[inFile.Length];

                for (int fileIndex = 0; fileIndex < inFile.Length; fileIndex++)
                {
                    m_oInPut[fileIndex] = Reader.ReadByte();
                }

                Reader.Close();
                inFile.Close();
            }
            else
            {
                //For reading the pre-VB.NET format encryption... 
                m_bOldEncryption = true;
                // Older files are read as text and re-encoded with Encoding.Default, because
                // Encrypt checks m_bOldEncryption.
                StreamReader streamReader = new StreamReader(sFilePathAndName);
                this.m_sCryptedFile = streamReader.ReadToEnd();
                streamReader.Close();
            }
			
			oResult = Decrypt();
			m_bOldEncryption = false;
			if(!oResult.IsSuccess)
			{
				oResult = new Result(31012, ResultSeverity.ERROR, "Decryption failed");
				return null;
			}
            // After Decrypt, this field holds the decoded plain text, not the cipher text it held
            // before.
            return m_sCryptedFile;
		}

		#region File encrypter
		
		private Result Encrypt(bool encrypt)
		{
			Result oResult = Result.Success;
			try
			{
				long lIndex1 	= 0;// state table index	
				long lIndex2	= 0;// state table index
				byte [] arrInputBytes = null;

				System.Text.Encoding oEncoding;
				if (this.m_bOldEncryption)
				{
					oEncoding = Encoding.Default;
				}
				else
				{
					oEncoding = Encoding.UTF8;
				}

				if(m_oInPut == null)
					arrInputBytes = oEncoding.GetBytes(m_sCleanFile);
				else
				{
					arrInputBytes = m_oInPut;
					m_oInPut = null;
				}
				
				if(encrypt)
				{
					// When encrypting, any non-ASCII byte becomes a space before the XOR. A
					// decrypted file therefore contains only ASCII.
					for(int index = 0; index < arrInputBytes.Length; index++)
					{
						if(arrInputBytes[index] >= 128 || arrInputBytes[index] < 0)
						{
							arrInputBytes[index] = 0x20;
						}
					}
				}
				
				m_oOutPut = new byte [arrInputBytes.Length];
				
				// encrypt it
				
				byte [] arrStateTable = new byte[m_nStateTableLen];
                // Working on a copy leaves m_nStateTable untouched, so the next call repeats the
                // same keystream.
                m_nStateTable.CopyTo(arrStateTable, 0);
				
				for(long index = 0; index < arrInputBytes.Length; ++index)
				{
					lIndex1 = ( lIndex1 + 1 ) % m_nStateTableLen;
					lIndex2 = ( lIndex2 + arrStateTable[lIndex1] ) % m_nStateTableLen;
					
					// swap
					
					byte bTemp = arrStateTable[lIndex1];
					arrStateTable[lIndex1] = arrStateTable[lIndex2];
					arrStateTable[lIndex2] = bTemp;
					
					byte oInput = arrInputBytes[index];

					// The keystream byte is S[(S[i] + S[j]) % 255], XORed with the input byte.
					// Applying the same keystream again restores the original.
					byte oKeyByte = arrStateTable[(arrStateTable[lIndex1] + arrStateTable[lIndex2]) % m_nStateTableLen];
					
					m_oOutPut[index] = (byte)(oInput ^ (oKeyByte));
				}

				
				// Turns the output bytes back into text with the same encoding.
				// ConvertFromEncryptToString returns this string.
				char [] arrOutputChars = new char[oEncoding.GetCharCount(m_oOutPut, 0, m_oOutPut.Length)];
				oEncoding.GetChars(m_oOutPut, 0, m_oOutPut.Length, arrOutputChars, 0);
				this.m_sCryptedFile = new string(arrOutputChars);
			}
			catch
			{
				oResult = new Result(31012, ResultSeverity.ERROR, "Encryption Failed");
			}
			return oResult;
		}
		#endregion

		#region File decrypter

		private Result Decrypt()
		{
			Result oResult = Result.Success;
			try
			{
				// Passes old-format text to Encrypt through m_sCleanFile. In the byte path
				// m_oInPut is set and takes precedence.
				m_sCleanFile = m_sCryptedFile;
				oResult = Encrypt(false);		
				if(!oResult.IsSuccess)
				{
					oResult = new Result(31012, ResultSeverity.ERROR, "Decryption Failed");
				}
			}
			catch
			{
				oResult = new Result(31012, ResultSeverity.ERROR, "Decryption Failed");
			}
			return oResult;
		}

		#endregion
	}
}
