// Stand-in for the game's networking layer (SNetwork): master flag, players' network identity and session commands.
using System.Collections.Generic;

namespace SNetwork
{
    public static class SNet
    {
        public static bool IsMaster { get; set; } = true;
        public static SNet_SyncManager Sync { get; } = new();
    }

    public enum SNet_ChannelType { GameNonCritical, GameOrderCritical }

    public enum eSessionCommandType { RestartSession }

    public class SNet_Player
    {
        public string NickName { get; set; }
        public bool IsBot { get; set; }
    }

    public class SNet_SyncManager
    {
        public List<eSessionCommandType> Commands { get; } = new();
        public void SessionCommand(eSessionCommandType type, byte data) => Commands.Add(type);
    }
}
