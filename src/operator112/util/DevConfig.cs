/*
 * Gathers development switches and a set of section config objects under one serializable root.
 * Each section is created by its field initializer, so a fresh DevConfig has non-null sections
 * that carry their own class defaults. Separate DevConfig instances get separate section objects.
 * The flat fields cover an FPS counter, background running, end-call stars, a district detection
 * offset and a production config override.
 */
using System;


namespace com.drarezo.operator112.util
{
    [Serializable]
    public class DevConfig
    {
        public bool fpsCounter;

        public bool overrideProdConfig;
        /// <summary>
        /// This field has no initializer, so it starts at 0.
        /// </summary>
        public int overrideProdConfigVersion;

        /// <summary>
        /// A const belongs to the type rather than to each instance, so it is not one of the
        /// per-instance values that serialization stores, and its value is compiled into the code
        /// that reads it.
        /// </summary>
        public const int curentVersionConfig = 1;

        public bool devCommands;

        public bool runInBackground = true;

        public bool viewStarsOnEndCall = true;

        public float districtDetectionOffsetValue = 0.01f;

        public CityGeometryConfig cityGeometry = new CityGeometryConfig();
        public WebServiceConfig webService = new WebServiceConfig();
        public IncidentsConfig incidents = new IncidentsConfig();
        public GameConfig game = new GameConfig();
        public MailConfig mailConfig = new MailConfig();
        public ValidationConfig validation = new ValidationConfig();
        public BigFireConfig bigFire = new BigFireConfig();
        public TrafficConfig trafficConfig = new TrafficConfig();
        public FireParametersConfig fireParameters = new FireParametersConfig();
        public WeatherNotifications weatherNotifications = new WeatherNotifications();
        public WeatherConfig weatherConfig = new WeatherConfig();
        public CareerConfig careerConfig = new CareerConfig();
        public TutorialsConfig tutorialConfig = new TutorialsConfig();
        public StoryModulesConfig storyModulesConfig = new StoryModulesConfig();
        public ScriptingConfig scriptingConfig = new ScriptingConfig();
        public EventConfig eventConfig = new EventConfig();
        public TimeCampaneConfig timeCampaneConfig = new TimeCampaneConfig();
        public DebugConfig debuggingConfig = new DebugConfig();
        public OptimizationConfig optimizationConfig = new OptimizationConfig();
    }
}
