namespace NORREMEX.ExtraBackup.Service
{
    using System.Media;

    /// <summary>
    /// Plays the sound file of an alert; one sound at a time.
    /// </summary>
    public static class MySoundPlayer
    {
        private static SoundPlayer player;

        public static void Open(string path)
        {
            player = new SoundPlayer(path);
            player.Load();
        }

        public static void Play()
        {
            if (player != null)
            {
                player.Play();
            }
        }

        public static void Close()
        {
            if (player != null)
            {
                player.Stop();
                player.Dispose();
                player = null;
            }
        }
    }
}
