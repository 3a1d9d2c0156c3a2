// Stand-in for the audio/video library's start-up and shut-down calls (ValvoroAV). The real
// library initialises media decoding; nothing of that exists here, so both calls do nothing.
namespace EasyClassServer.MediaLib
{
    public static class ValvoroAV
    {
        public static void AVInitialize() { }

        public static void AVUninitialize() { }
    }
}
