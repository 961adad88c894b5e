/*
 * Converts between strings and bytes for DataManager in two pairs: plain converts between a string
 * and its UTF-8 bytes, and XOR also XORs every byte with the first byte of keyNumber. Applying the
 * same XOR twice restores the input, so each decoder undoes its matching encoder.
 */
namespace ZendaVel.Data{
    using System.Text;
    using UnityEngine;
    using System.Security.Cryptography;

    class Encryption{
        public Encryption(){
        }
        
        private static byte[] keyNumber = new byte[]{ 0x00 };
        
        public static byte[] encryptionPlain( string src ){
            var bytes = Encoding.UTF8.GetBytes( src );
            
            return bytes;
        }
        
        public static string decryptionPlain( byte[] bytes ){
            var src = Encoding.UTF8.GetString( bytes );
            
            return src;
        }
        public static byte[] encryptionXOR( string src ){
            var bytes = Encoding.UTF8.GetBytes( src );
            
            for( int index = 0; index < bytes.Length; ++index ){
                bytes[ index ] ^= keyNumber[ 0 ];
            }
            
            return bytes;
        }
        
        public static string decryptionXOR( byte[] bytes ){
            // The caller's array is changed in place, so after this call it no longer holds the
            // bytes that were passed in.
            for( int index = 0; index < bytes.Length; ++index ){
                bytes[ index ] ^= keyNumber[ 0 ];
            }
            var src = Encoding.UTF8.GetString( bytes );
            
            return src;
        }
    }
}
