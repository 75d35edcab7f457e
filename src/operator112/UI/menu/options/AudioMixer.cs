/*
 * Holds the global volume levels for main, ambient, background and dialog audio as static
 * properties, each raising its own event when its value actually changes. The static constructor
 * first fills the fields from the player config directly, so no events fire at that point.
 * LoadFromConfig reads the config again through the setters, so subscribers react to the restored
 * values. SaveToConfig writes the current fields back and asks Config to save them.
 */
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.UI.menu.options
{
    public static class AudioMixer
    {
        public delegate void VolumeChanged();
        public static event VolumeChanged MainVolumeChanged;
        public static event VolumeChanged AmbientVolumeChanged;
        public static event VolumeChanged BackgroundVolumeChanged;
        public static event VolumeChanged DialogsVolumeChanged;

        static float main;
        static float ambient;
        static float background;
        static float dialogs;
        public static float Main
        {
            get { return main; }
            set
            {
                // Uses exact float comparison, so setting the same value again raises no event and
                // repeated loads or slider echoes cause no extra recalculation.
                if (value != main)
                {
                    main = value;

                    // With no subscribers the event is null and invoking it would throw, so it is
                    // checked first.
                    if (MainVolumeChanged != null)
                    {
                        MainVolumeChanged();
                    }
                }
            }
        }
        public static float Ambient
        {
            get { return ambient; }
            set
            {
                if (value != ambient)
                {
                    ambient = value;

                    if (AmbientVolumeChanged != null)
                    {
                        AmbientVolumeChanged();
                    }
                }
            }
        }
        public static float Background
        {
            get { return background; }
            set
            {
                if (value != background)
                {
                    background = value;

                    if (BackgroundVolumeChanged != null)
                    {
                        BackgroundVolumeChanged();
                    }
                }
            }
        }
        public static float Dialogs
        {
            get { return dialogs; }
            set
            {
                if (value != dialogs)
                {
                    dialogs = value;

                    if (DialogsVolumeChanged != null)
                    {
                        DialogsVolumeChanged();
                    }
                }
            }
        }

        static AudioMixer()
        {
            // Runs before the first use of any member, so Config.instance and its player config
            // must already be available at that moment.
            main = Config.instance.playerConfig.options.audio.main;
            ambient = Config.instance.playerConfig.options.audio.ambient;
            background = Config.instance.playerConfig.options.audio.background;
            dialogs = Config.instance.playerConfig.options.audio.dialogs;
        }

        public static void LoadFromConfig()
        {
            // Unlike the static constructor, these assignments go through the properties, so they
            // raise change events, but only for levels that differ from the current ones.
            Main = Config.instance.playerConfig.options.audio.main;
            Ambient = Config.instance.playerConfig.options.audio.ambient;
            Background = Config.instance.playerConfig.options.audio.background;
            Dialogs = Config.instance.playerConfig.options.audio.dialogs;
        }

        public static void SaveToConfig()
        {
            Config.instance.playerConfig.options.audio.main = main;
            Config.instance.playerConfig.options.audio.ambient = ambient;
            Config.instance.playerConfig.options.audio.background = background;
            Config.instance.playerConfig.options.audio.dialogs = dialogs;

            // Called only after all four levels have been copied into the config.
            Config.instance.SavePlayerConfig();
        }

    }
}
