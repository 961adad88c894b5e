/*
 * Saves an object to a file and loads it back, as JSON through LitJson by default or as XML
 * through XmlSerializer. saveData serializes to a string and, without an encryption function,
 * writes it as text; with one, it writes the returned bytes as binary, first truncating any
 * existing file. loadData reads the whole file as bytes, turns them into a string with the given
 * decryption function or plain UTF-8 decoding, then deserializes in the chosen format. Save and
 * load calls must use matching formats and matching encode and decode functions, such as
 * Encryption's plain or XOR pairs.
 */
namespace ZendaVel.Data{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    
    using UnityEngine;

    class DataManager{
        public enum SerializeType{
            JSON,
            XML,
        }
        
        public DataManager(){
        }

        public static void saveData<T>( T instance, string filePath, Func<string, byte[]> encryption=null, SerializeType serializeType=SerializeType.JSON){
            string serializeData = null;

            switch( serializeType ){
                case SerializeType.JSON :
                // The default label shares the JSON branch, so any value not listed is saved as
                // JSON.
                default : {
                    serializeData = LitJson.JsonMapper.ToJson( instance );
                    break;
                }
                case SerializeType.XML : {
                    StringWriter writer = new StringWriter();
                    
                    // The finally block disposes the writer even when serialization throws.
                    try{
                        XmlSerializer serializer = new XmlSerializer( typeof( T ) );
                        serializer.Serialize( writer, instance );
                        serializeData = writer.ToString();
                    }finally{
                        if( writer != null ){
                            writer.Dispose();
                        }
                    }
                    break;
                }
            }
            
            // encrypt.
            byte[] encrypted = null;
            if( encryption != null ){
                encrypted = encryption( serializeData );
                
            }else{
                // StreamWriter creates or overwrites the file and writes UTF-8 without a byte
                // order mark, which loadData's default decoding reads back.
                using( StreamWriter writer = new StreamWriter( filePath ) ){
                    writer.Write( serializeData );
                }
                return;
            }

            // write to file.
            using( FileStream fs = new FileStream( filePath, FileMode.OpenOrCreate ) ){
                // FileMode.OpenOrCreate does not truncate, so without this a 100-byte old file
                // overwritten with 60 bytes would keep 40 stale trailing bytes.
                fs.SetLength( 0 );
                using( BinaryWriter writer = new BinaryWriter( fs ) ){ 
                    writer.Seek( 0, SeekOrigin.Begin );    //先頭にカーソルを戻す 
                    writer.Write( encrypted );
                }
            }
        }
        
        public static T loadData<T>( string filePath, Func<byte[], string> decryption=null, SerializeType serializeType=SerializeType.JSON ){
            using( FileStream fs = new FileStream( filePath, FileMode.Open, FileAccess.Read ) ){
                using( BinaryReader reader = new BinaryReader( fs ) ){
                    byte[] readData = new byte[ fs.Length ];
                    reader.Read( readData, 0, readData.Length );
           
                    string deserializeData = null;
                    if( decryption != null ){
                        deserializeData = decryption( readData );
                    }else{
                        // Without a decryption function the bytes are decoded as UTF-8, matching
                        // the text that saveData writes when no encryption function is given.
                        deserializeData = Encryption.decryptionPlain( readData );
                    }
                    
                    switch( serializeType ){
                        case SerializeType.JSON :
                        default : {
                            return LitJson.JsonMapper.ToObject<T>( deserializeData );
                        }
                        case SerializeType.XML : {
                            StringReader stringReader = new StringReader( deserializeData );
                            
                            // The using block disposes the string reader once deserialization
                            // finishes or throws.
                            using( stringReader ){
                                XmlSerializer serializer = new XmlSerializer( typeof( T ) );
                                XmlReaderSettings settings = new XmlReaderSettings();
                                // With no resolver, the reader does not fetch external resources
                                // the document refers to.
                                settings.XmlResolver = null;
                                using( XmlReader xmlReader = XmlReader.Create( stringReader, settings ) ){
                                    return ( T )serializer.Deserialize( xmlReader );
                                }
                            }
                        }
                    }
                }               
            }                        
        }
    }
}
