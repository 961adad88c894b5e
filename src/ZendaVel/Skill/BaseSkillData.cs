/*
 * Describes one skill read from an XML resource and keeps every loaded skill in a static table
 * keyed by skillKey. InitSkillTable loads the text asset, seeds a NameTable with the tag
 * constants, parses the text into an XmlDocument, and builds one BaseSkillData per child of the
 * root element. getData looks skills up afterwards. The XML constructor walks each skill's child
 * tags, and setSkillEffects fills the per-effect arrays that BaseSkill reads by its effect index.
 * Fields with no matching tag keep their initializers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
namespace ZendaVel.Skill
{
	using TTime;
	using Parse;
	
	/// <summary>
	/// 技を管理するクラス.
	/// 技はいくつかのスキルで構成されている.
	/// </summary>
	internal class BaseSkillData
	{
		/// <summary>
		/// Leaves every field at its default; only the XmlNode constructor reads tags.
		/// </summary>
		public BaseSkillData()
		{}
		#region 変数宣言
		
		// xmlのタグ
		const string Key    = "key";
		/// <summary>
		/// These tag strings must be the same instances added in AddNameTable, because the parser
		/// compares node names to them with ReferenceEquals.
		/// </summary>
		const string Name   = "name";
		const string Delete = "delete";
		const string Target = "target";
		const string Summon = "summon";
		const string Follow = "follow";
		const string Exec   = "exec";
		const string Effect = "effect";
		const string HitType  = "hitType";
		const string HitForce = "hitForce";
		const string Time = "time";
		
			
		const string Effects = "effects";
		const string Data   = "data";
		const string Range  = "range";
		const string Offset = "offset";
		const string Rotation = "rotation";
		
		/// <summary>
		/// スキルのキー.
		/// この値でスキルデータを見つける.
		/// </summary>
		public string skillKey;
		
		/// <summary>
		/// スキルの名前のキー.
		/// LocalizeManagerにより置き換える.
		/// </summary>
		public string nameKey;
		
		/// <summary>
		/// 技の種類.
		/// ・Magic  射程/魔法攻撃力 = 守備力/修正値
		/// ・Physic 射程/物理攻撃力 = 守備力/修正値
		/// </summary>
		public SkillType skillType;
		
		/// <summary>
		/// 所属するキャラクターのが消えた時にスキルがなくなるかを示す.
		/// </summary>
		public bool isOwnerDelete;
		
		/// <summary>
		/// 攻撃範囲種類.
		/// </summary>
		public int[] rangeType;
		/// <summary>
		/// 攻撃範囲の値.
		/// </summary>
		public float[][] rangeValue;
		
		/// <summary>
		/// Per-effect offset and rotation, with one entry per child of the effects tag.
		/// </summary>
		public Vector3[]    rangeOffset;
		public Quaternion[] rangeRotation;
		
		/// <summary>
		/// タイマータイプ.
		/// </summary>
		public TimerType timerType;
		/// <summary>
		/// 効果の発動が始まるまでの時間.
		/// </summary>
		public float[] hitTime;
		
		/// <summary>
		/// 効果(与えるダメージのベース値).
		/// 名前はpowerNameに.
		/// 説明文の値は、24で置き換える.
		/// {power}(power値)
		/// ex)
		/// speedと書いてあったら、
		/// source.speedの値を代入する.
		/// </summary>
		public float[] power;
		
		
		public object[] summonData;
		/// <summary>
		/// 最大の対象数.
		/// 対象に設定した数になったら、
		/// ターゲットが接触しても効果を発さずに終了する.
		/// </summary>
		public int[] maxSkillEffectTarget;
		/// <summary>
		/// 効果の種類.
		/// </summary>
		public SkillEffectType skillEffectType;
		/// <summary>
		/// 効果の実行方法の種類.
		/// </summary>
		public SkillEffectExecType skillEffectExecType;
		/// <summary>
		/// 効果の発動を命令する敵の種類.
		/// </summary>
		public int[] hitTargetClassType;
		/// <summary>
		/// 効果の発動を命令する敵の種類(条件).
		/// </summary>
		public ForceHitType hitTargetForceType;
		/// <summary>
		/// 全員の接触判定の最大数.
		/// この数に達した場合オブジェクトは消える.
		/// </summary>
		public int maxTarget;
		/// <summary>
		/// 最後の召喚データ.
		/// </summary>
		public object summonDataLast;
		
		/// <summary>
		/// 遅延時間.
		/// </summary>
		public int hitWait;
		
		/// <summary>
		/// 飛翔体を飛ばしている人が死亡した際に消えるかを示す.
		/// </summary>
		public bool isFollow;
		
		/// <summary>
		/// 破壊パターンの種類.
		/// </summary>
		public SkillDestructionType skillDestructionType;
		/// <summary>
		/// 破壊パターンの値.
		/// </summary>
		public float destructionValue;
		
		/// <summary>
		/// 破壊パターンの種類(耐久値).
		/// </summary>
		public int endurance;
		
		/// <summary>
		/// 破壊パターンの種類(耐久値).
		/// </summary>
		public int enduranceAtk;
		
		/// <summary>
		/// 破壊数.
		/// </summary>
		public int destructionMaxTarget;
		/// <summary>
		/// Checked against hitTarget.type, together with the force filter, when BaseSkill counts
		/// destroyed targets.
		/// </summary>
		public int[] destructionHitTargetClassType;
		public ForceHitType destructionForceHitType;
		
		/// <summary>
		/// Used by Bullet skills as the spawn offset, the launch direction scaled by speed, and an
		/// extra rotation, all relative to the skill's rotation.
		/// </summary>
		public Vector3 startOffset = new Vector3(0.0f, 0.5f, 0.0f);
		public Vector3 startDirection = new Vector3(0.0f, 1.0f, 0.0f);
		public Quaternion startRotation = Quaternion.identity;
		
		/// <summary>
		/// 速度
		/// </summary>
		public float speed;
		
		/// <summary>
		/// 前回ヒットした対象を取り除く.
		/// </summary>
		public bool previousHitCheck = true;
		
		/// <summary>
		/// スキル名.
		/// </summary>
		public string name{get;set;}
		
		#endregion
		
		/// <summary>
		/// Filled by InitSkillTable and null until then, so getData needs a load first.
		/// </summary>
		protected static Dictionary<string, BaseSkillData> skillTable;
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BaseSkillData(XmlNode xmlNode)
		{
			var nodes = xmlNode.ChildNodes;
			// The element's own name is the default key and name; key and name child tags override
			// them.
			this.skillKey = xmlNode.Name;
			this.name = this.skillKey;
			
			// Failures are collected with &= so every tag is still read, and are then reported
			// once by the FormatException below. The exec, effect, hitForce and time tags use
			// Enum.Parse, which throws at once on an unknown name.
			var sucess = true;
			
			for (int i = 0; i < nodes.Count; i++)
			{
				var node = nodes[i];
				if (object.ReferenceEquals(node.Name, BaseSkillData.Key))
				{
					this.skillKey = node.InnerText;
				}
				else
				if (object.ReferenceEquals(node.Name, BaseSkillData.Name))
				{
					this.name = node.InnerText;
				}
				else
				if (object.ReferenceEquals(node.Name, Delete))
				{
					sucess &= bool.TryParse(node.InnerText, out this.isOwnerDelete);
				}
				else
				// 最大の対象数.
				if (object.ReferenceEquals(node.Name, Target))
				{
					sucess &= int.TryParse(node.InnerText, out this.maxTarget);
				}
				else
				if (object.ReferenceEquals(node.Name, Summon))
				{
				}
				else
				// 持ち主に付き従う.
				if (object.ReferenceEquals(node.Name, Follow))
				{
					sucess &= bool.TryParse(node.InnerText, out this.isFollow);
				}
				else
				if (object.ReferenceEquals(node.Name, Exec))
				{
					this.skillEffectExecType = (SkillEffectExecType)Enum.Parse(typeof(SkillEffectExecType), node.InnerText);
				}
				else
				// 効果タイプ.
				if (object.ReferenceEquals(node.Name, Effect))
				{
					this.skillEffectType = (SkillEffectType)Enum.Parse(typeof(SkillEffectType), node.InnerText);
				}
				else
				if (object.ReferenceEquals(node.Name, HitType))
				{
					sucess &= ParseUtil.TryParseIntsBySplit(node.InnerText, ref this.hitTargetClassType, -1, ',');
				}
				else
				if (object.ReferenceEquals(node.Name, HitForce))
				{
					this.hitTargetForceType = (ForceHitType)Enum.Parse(typeof(ForceHitType), node.InnerText);
				}
				else
				if (object.ReferenceEquals(node.Name, Time))
				{
					// time=タイマータイプ,時間,時間...
					var time = node.InnerText.Split(new char[]{','}, 2);
					// The text is split into at most two parts, so "Lap,0.5,1.5" gives timerType
					// Lap and the list "0.5,1.5" for hitTime. Text with no comma has no second
					// part and fails at time[1].
					this.timerType = (TimerType)Enum.Parse(typeof(TimerType), time[0]);
					sucess &= ParseUtil.TryParseFloatsBySplit(time[1], ref this.hitTime, -1, ',');
				}
				else
				if (object.ReferenceEquals(node.Name, Effects))
				{
					sucess &= this.setSkillEffects(node);
				}
			}
			
			if (!sucess)
			{
				throw new FormatException("skill " + this.skillKey + ": a value cannot be parsed");
			}
		}
		
		/// <summary>
		/// 攻撃効果.
		/// </summary>
		private bool setSkillEffects(XmlNode xmlNode)
		{
			// The arrays are sized by the number of child nodes, one slot per effect, and effect j
			// writes slot j.
			int effectCount = xmlNode.ChildNodes.Count;
			this.rangeType   = new int[effectCount];
			this.rangeOffset = new Vector3[effectCount];
			this.rangeRotation = new Quaternion[effectCount];
			this.maxSkillEffectTarget = new int[effectCount];
			
			var nodes = xmlNode.ChildNodes;
			var sucess = true;
			for (int j = 0; j < nodes.Count; j++)
			{
				XmlNode node = nodes[j];
				var childs = node.ChildNodes;
				
				for (int k = 0; k < childs.Count; k++)
				{
					XmlNode child = childs[k];
					if (object.ReferenceEquals(child.Name, BaseSkillData.Range))
					{
						continue;
					}
					else
					if (object.ReferenceEquals(child.Name, BaseSkillData.Offset))
					{
						// Offset and rotation are comma-separated and parsed straight into slot j.
						sucess &= ParseUtil.TryParseVector3(child.InnerText, ref this.rangeOffset[j], ',');
					}
					else
					if (object.ReferenceEquals(child.Name, BaseSkillData.Rotation))
					{
						sucess &= ParseUtil.TryParseQuaternion(child.InnerText, ref this.rangeRotation[j], ',');
					}
					else
					if (object.ReferenceEquals(child.Name, BaseSkillData.Target))
					{
						// A missing target tag leaves 0, which BaseSkill treats as no per-effect
						// limit.
						sucess &= int.TryParse(child.InnerText, out this.maxSkillEffectTarget[j]);
					}
					else
					if (object.ReferenceEquals(child.Name, BaseSkillData.Effect))
					{
					}
				}
			}
			
			return sucess;
		}
		
		/// <summary>
		/// キーからスキルデータを取得する.
		/// </summary>
		public static BaseSkillData getData(string key)
		{
			// Throws KeyNotFoundException for an unknown key.
			return skillTable[key];
		}
		
		/// <summary>
		/// Adds each tag constant so that the names the document reads come back as these same
		/// string instances, which the ReferenceEquals checks rely on.
		/// </summary>
		protected static NameTable AddNameTable(NameTable nameTable)
		{
			nameTable.Add(BaseSkillData.Key   );
			nameTable.Add(BaseSkillData.Name  );
			nameTable.Add(BaseSkillData.Delete);
			nameTable.Add(BaseSkillData.Summon);
			nameTable.Add(BaseSkillData.Target);
			nameTable.Add(BaseSkillData.Target);
			nameTable.Add(BaseSkillData.Effect);
			nameTable.Add(BaseSkillData.Data  );
			
			nameTable.Add(BaseSkillData.Range);
			nameTable.Add(BaseSkillData.Offset);
			nameTable.Add(BaseSkillData.Rotation);
			nameTable.Add(BaseSkillData.Time);
			nameTable.Add(BaseSkillData.Exec);
			nameTable.Add(BaseSkillData.Follow);
			nameTable.Add(BaseSkillData.HitType);
			nameTable.Add(BaseSkillData.HitForce);
			nameTable.Add(BaseSkillData.Effects);
			
			return nameTable;
		}
		
		/// <summary>
		/// xmlファイルからスキルテーブルの生成.
		/// </summary>
		public static void InitSkillTable(string path)
		{
			// The previous dictionary is cleared and then replaced, so a reload starts empty.
			if (skillTable != null)
			{
				skillTable.Clear();
			}
			skillTable = new Dictionary<string, BaseSkillData>();
			
			// xmlの読み込み.
			TextAsset textAsset = Resources.Load(path) as TextAsset;
			
			
			NameTable nameTable = new NameTable();
			AddNameTable(nameTable);
			
			var xmlDoc = new XmlDocument(nameTable);
			// textAsset is null when the path is missing or the asset is not a TextAsset, and
			// reading text then throws.
			XmlParser.XmlFromASHTable1(xmlDoc, textAsset.text);
			
			// Each child of the root element is one skill; a repeated skillKey makes
			// Dictionary.Add throw.
			foreach (XmlNode skillNode in xmlDoc.DocumentElement.ChildNodes)
			{
				var baseskillData = new BaseSkillData(skillNode);
				skillTable.Add(baseskillData.skillKey, baseskillData);
			}
		}
	}
}
