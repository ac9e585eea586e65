using FishNet.Broadcast;

/// <summary>The broadcast the lobby's host sends to the player it kicks out.</summary>
public struct NetworkKickPlayer : IBroadcast
{
}
