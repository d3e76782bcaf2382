// Stands in for the OUYA SDK's player enum.
namespace OuyaSDK
{
	public enum OuyaPlayer { none, player1, player2, player3, player4 }
}
