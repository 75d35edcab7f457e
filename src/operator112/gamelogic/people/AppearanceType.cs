/*
 * Describes a person's look and voice as race, sex, age, criminal flag and voice-set index, and
 * serves as the key FacesDatabase uses to find face sprites. Equality and hashing cover only race,
 * sex, age and the criminal flag, so instances that differ only in voiceSet find the same faces.
 * NonCriminalVersion lazily builds and caches a non-criminal twin, which face lookups use when a
 * criminal appearance has no set of its own.
 */
namespace com.drarezo.operator112.gamelogic.people
{
    using UnityEngine;

    [System.Serializable]
    public class AppearanceType
    {
        private AppearanceType() { } //for FullSerializer

        public AppearanceType(PeopleEnums.Age age, PeopleEnums.Race race, PeopleEnums.Sex sex, bool isCriminal, int voiceSet)
        {
            this.age = age;
            this.race = race;
            this.sex = sex;
            this.isCriminal = isCriminal;
            this.voiceSet = voiceSet;
        }

        [SerializeField] private PeopleEnums.Race race;
        [SerializeField] private PeopleEnums.Sex sex;
        [SerializeField] private PeopleEnums.Age age;
        [SerializeField] private int voiceSet;
        [SerializeField] private bool isCriminal;


        /// <summary>
        /// Cache for NonCriminalVersion; kept out of serialization, so it is rebuilt on demand
        /// after loading.
        /// </summary>
        [FullSerializer.fsIgnore] private AppearanceType nonCriminalVersion;


        public PeopleEnums.Age Age { get { return age; } }
        public PeopleEnums.Race Race { get { return race; } }
        public PeopleEnums.Sex Sex { get { return sex; } }
        public int VoiceSet { get { return voiceSet; } }

        public bool IsCriminal { get { return isCriminal; } }

        /// <summary>
        /// A criminal instance gets a new copy with isCriminal false and a fresh random voice set
        /// in [0, VoiceSetAmount), built once and then reused; a non-criminal instance returns
        /// itself.
        /// </summary>
        public AppearanceType NonCriminalVersion
        {
            get
            {
                if (nonCriminalVersion == null)
                {
                    if (isCriminal)
                    {
                        nonCriminalVersion = new AppearanceType(age, race, sex, false,
                            Random.Range(0, UI.ingame.RadioMessageLibrary.VoiceSetAmount));
                    }
                    else
                    {
                        nonCriminalVersion = this;
                    }
                }
                return nonCriminalVersion;
            }
        }


        public override string ToString()
        {
            return $"{race}, {sex}, {age}" + (isCriminal ? ", CRIMINAL" : string.Empty);
        }

        public override bool Equals(object obj)
        {
            var type = obj as AppearanceType;
            return type != null && age == type.age && race == type.race && sex == type.sex && isCriminal == type.isCriminal;
        }

        public PeopleEnums.Sex GetSex() => sex;

        /// <summary>
        /// Mixes the same four fields that Equals compares, so equal instances hash alike; overflow
        /// wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1310159115;
            hashCode = hashCode * -1521134295 + age.GetHashCode();
            hashCode = hashCode * -1521134295 + race.GetHashCode();
            hashCode = hashCode * -1521134295 + sex.GetHashCode();
            hashCode = hashCode * -1521134295 + isCriminal.GetHashCode();
            return hashCode;
        }
    }
}
