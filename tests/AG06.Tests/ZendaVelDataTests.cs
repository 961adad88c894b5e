/*
 * Saves one Dumped object with DataManager as JSON and as XML, each with no encryption, plain
 * encryption and XOR, into one temporary file, and loads it back each time. loadsSaved checks
 * every field after each load, including the string left null.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZendaVel.Data;

namespace AG06.Tests
{
	public class ZendaVelDataTests
	{
		[Fact]
		public void DataManagerSavesAndLoadsJsonAndXmlPlainOrXor()
		{
			// A new Guid keeps the file name apart from other runs.
			string file = Path.Combine(Path.GetTempPath(), "ag06 data " + Guid.NewGuid());
			Dumped saved = new Dumped { name = "fire", values = new[] { 7, 8, 9 } };
			saved.part.x = 2.5f;
			Action<DataManager.SerializeType, Func<byte[], string>> loadsSaved = (type, decryption) =>
			{
				Dumped loaded = DataManager.loadData<Dumped>(file, decryption, type);
				Assert.Equal(new object[] { "fire", 7, 8, 9, 2.5f, null },
					new object[] { loaded.name, loaded.values[0], loaded.values[1], loaded.values[2], loaded.part.x, loaded.empty });
			};

			foreach (DataManager.SerializeType type in new[] { DataManager.SerializeType.JSON, DataManager.SerializeType.XML })
			{
				DataManager.saveData(saved, file, null, type);
				string text = File.ReadAllText(file);
				loadsSaved(type, null);
				DataManager.saveData(saved, file, Encryption.encryptionPlain, type);
				// Plain encryption writes the same text as no encryption.
				Assert.Equal(text, File.ReadAllText(file));
				loadsSaved(type, Encryption.decryptionPlain);
				DataManager.saveData(saved, file, Encryption.encryptionXOR, type);
				byte[] xor = File.ReadAllBytes(file);
				// XOR keeps one byte for each character of the text.
				Assert.Equal(text.Length, xor.Length);
				loadsSaved(type, Encryption.decryptionXOR);
				if (type == DataManager.SerializeType.JSON)
				{
					// The JSON keeps the field order and writes the unset string as null.
					Assert.Equal("{\"name\":\"fire\",\"values\":[7,8,9],\"part\":{\"x\":2.5},\"empty\":null}", text);
				}
				else
				{
					Assert.Contains("\n  <name>fire</name>\n  <values>\n    <int>7</int>", text);
				}
			}
			File.Delete(file);
		}
	}
}
