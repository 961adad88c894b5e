/// <summary>
/// synchronization of a MyNetworkView.
/// </summary>
public enum ViewSynchronization
{
	/// <summary>
	/// Declared outside NetworkLib, so it is used without that namespace.
	/// </summary>
	Off,
	ReliableDeltaCompressed,
	Unreliable,
	NetworkBehavior
}

namespace NetworkLib
{
	public enum MyRPCMode
	{
		All,
		Others,
		Server,
		All_Server
	}

	public enum MyRPCDelayMode
	{
		None,
		Controller,
		Draw
	}

	public enum MyRPCSendMode
	{
		None,
		IsEqualLevel
	}

	public enum ViewType
	{
		None,
		Scene,
		Allocated
	}

	public enum ConnectionState
	{
		Connected,
		Disconnected,
		OffLine,
		StateSending
	}

	public enum NetworkType
	{
		None,
		Library,
		LocalPeer
	}

	public enum MyNetworkConnectionError
	{
		CreateSocketOrThreadFailure,
		ConnectionFailed
	}

	public enum MyNetworkDisconnection
	{
		Disconnected
	}

	public enum MyMasterServerEvent
	{
		RoomListReceived,
		RegistrationSucceeded
	}

	/// <summary>
	/// type of a RPC parameter in a MyByteStream.
	/// </summary>
	public enum RPCparamType : byte
	{
		/// <summary>
		/// Backed by byte, so each tag fits one byte; the order fixes the values 0 to 14, so
		/// inserting or reordering members changes what stored tags mean.
		/// </summary>
		boolT,
		byteT,
		charT,
		shortT,
		intT,
		floatT,
		doubleT,
		QuaternionT,
		Vector2T,
		Vector3T,
		stringT,
		MyNetworkPlayerT,
		byteArrayT,
		MyByteStreamT,
		MyNetworkViewIDT
	}
}
