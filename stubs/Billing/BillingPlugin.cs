// Stand-in for the store's native in-app billing plug-in (Google Play / App Store), which the
// game reaches through VALRAVIO.AG06Lib. There is no store here: the device has no account,
// billing is not supported, and so nothing is ever bought or paid. Like the native plug-in it
// answers each call with a "type:data" message to NativeBillingCallResult on the GameObject
// named by SetSender (UnitySendMessage).
using UnityEngine;

namespace Billing
{
	public static class BillingPlugin
	{
		// the message types of the plug-in's answers
		public const string RESULT_SUCCESS_INVENTORY = "RESULT_SUCCESS_INVENTORY";
		public const string RESULT_PURCHASE_SUCCESS = "RESULT_PURCHASE_SUCCESS";
		public const string RESULT_PURCHASE_ALREADY_OWNED = "RESULT_PURCHASE_ALREADY_OWNED";
		public const string RESULT_SUPPORT_NOT = "RESULT_SUPPORT_NOT";
		public const string RESULT_FAILED_INVENTORY = "RESULT_FAILED_INVENTORY";
		public const string GET_ACCOUNT = "GET_ACCOUNT";
		public const string RESULT_END_INVENTORY = "RESULT_END_INVENTORY";
		public const string ASYNC_OPERATION_FAILED = "ASYNC_OPERATION_FAILED";

		static string sender;

		public static void SetSender(string gameObjectName)
		{
			sender = gameObjectName;
		}

		// the device's accounts, comma-separated: none here
		public static void GetAccount()
		{
			Answer(GET_ACCOUNT, string.Empty);
		}

		public static void StartSetup()
		{
			Answer(RESULT_SUPPORT_NOT, string.Empty);
		}

		public static void Purchase(string sku)
		{
			Answer(RESULT_SUPPORT_NOT, sku);
		}

		public static void Restore()
		{
			Answer(RESULT_SUPPORT_NOT, string.Empty);
		}

		static void Answer(string type, string data)
		{
			GameObject receiver = sender == null ? null : GameObject.Find(sender);
			if (receiver != null)
			{
				receiver.SendMessage("NativeBillingCallResult", type + ":" + data);
			}
		}
	}
}
