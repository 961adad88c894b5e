/*
 * Builds a text listing of an object's public instance fields and properties by reflection,
 * recursing into member values up to maxRecursion levels. Each nested level is marked with a
 * "|..." prefix. Collections list each element as name[i] and then expand it two levels deeper.
 * Exceptions while reading or expanding a member are swallowed, so a failing getter only drops
 * that member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ZendaVel.TDebug
{
	/// <summary>
	/// 変数の内容をダンプする.
	/// </summary>
	internal class Dumper
	{
		public int maxRecursion = 5;
	
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public Dumper()
		{
		}
		
		/// <summary>
		/// 代入可能なPHPのテキストを出力する.
		/// </summary>
		/// <param name='obj'>対象の変数.</param>
		public string var_export(object obj)
		{
			return obj == null ? "null" : _var_export(obj, 0);
		}
		
		/// <summary>
		/// 代入可能なPHPのテキストを出力する.
		/// </summary>
		/// <param name='obj'>
		/// 対象変数.
		/// </param>
		/// <param name='recursion'>
		/// ネストの階層.
		/// </param>
		private string _var_export(object obj, int recursion)
		{
			StringBuilder result = new StringBuilder();
			
			
			// The depth cap is the only thing that stops cyclic references, such as an object that
			// points back to itself.
			if (recursion < maxRecursion)
			{
				Type type = obj.GetType();
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
				
				setStringBuildObject(obj, result, fields, recursion);
				
				PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
				
				setStringBuildObject(obj, result, properties, recursion);
			}
			
			return result.ToString();
		}
		
		/// <summary>
		/// 結果にセットする.
		/// </summary>
		private void setStringBuildObject(object obj, StringBuilder result, MemberInfo[] members, int recursion)
		{
			foreach (var member in members)
			{
				try
				{
					object o = null;
					
					
					if (member is PropertyInfo)
					{
						PropertyInfo pi = (PropertyInfo)member;
						// Indexer properties need arguments, so GetValue throws for them and the
						// outer catch skips them.
						o = pi.GetValue(obj, null);
					}
					else if (member is FieldInfo)
					{
						FieldInfo fi = (FieldInfo)member;
						o = fi.GetValue(obj);
					}
					
					string space = string.Empty;
					string spaceParts = "|   ";
					string partsBase = "|...";
					
					if (recursion > 0)
					{
						// Depth 0 has no prefix; depth d has d-1 copies of "|   " before "|...",
						// so depth 2 gives "|   |...".
						space = new StringBuilder(partsBase).Insert(0, spaceParts, recursion - 1).ToString();
					}
						
					if (o != null)
					{
						string v = o.ToString();
						
						if (o is string)
						{
							// Strings are quoted so they stand apart from other ToString output.
							v = '"' + v + '"';
						}
						
						result.AppendFormat("{0}{1} = {2}\n", space, member.Name, v);
						
						try
						{
							if (!(o is ICollection))
							{
								result.Append(_var_export(o, recursion + 1));
							}
							else
							{
								int count = 0;
								
								// リストなどの処理
								foreach (var c in (ICollection)o)
								{
									string str = string.Format("{0}[{1}]", member.Name, count);
									
									
									// Elements are indented one step deeper than their
									// collection's first line, and their own members are expanded
									// two levels deeper.
									space = new StringBuilder(partsBase).Insert(0, spaceParts, recursion).ToString();
									result.AppendFormat("{0}{1} = {2}\n", space, str, c.ToString());
									result.Append(_var_export(c, recursion + 2));
									
									count++;
								}
								
								result.Append(_var_export(o, recursion + 2));
							}
						}
						catch
						{
						}
					}
					else
					{
						result.AppendFormat("{0}{1} = {2}\n", space, member.Name, "null");
					}
				}
				catch
				{
				}
			}
		}
	}
}
