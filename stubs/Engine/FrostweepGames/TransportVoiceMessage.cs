// Stand-in for the FrostweepGames voice-chat asset: only the network message the game relays.
namespace FrostweepGames.VoicePro.NetworkProviders.Mirror
{
    public struct TransportVoiceMessage : global::Mirror.NetworkMessage
    {
        public byte[] data;
    }
}
