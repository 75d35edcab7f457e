/*
 * Describes a person's identity and look, built through the nested Builder. Static name data and
 * demographic chances are loaded once through InitializeNames. Each Build then fills any unset
 * age, gender and race by weighted rolls, creates the appearance, picks a photo and an optional
 * civil hat, and draws missing names. The resulting PersonDetails keeps names and photo keys, and
 * it resolves photo, hat and mask sprites lazily from the faces database, caching them in fields
 * the serializer skips. Gear swaps the hat and masks, and the previous hat type is remembered so
 * it can be restored.
 */
using System;
using FullSerializer;
using JetBrains.Annotations;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.utilities.extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.people {
    [Serializable]
    public class PersonDetails {
        public class Builder {
            public string name { get; private set; }
            public string surname { get; private set; }
            public AppearanceType appearance;
            public PeopleEnums.Race race { get; private set; }
            public PeopleEnums.Age age { get; private set; }
            public PeopleEnums.Sex sex { get; private set; }
            public PeopleEnums.CustomPersonDetails customPersonDetails { get; private set; }
            public int rank { get; private set; }
            public bool isCriminal { get; private set; }
            public bool randomizeSurname { get; private set; }
            public string photoName { get; private set; }
            [CanBeNull] public string photoId { get; private set; }

            public HatType hatType { get; private set; }
            public string hatName { get; private set; }
            public string maskName { get; private set; }
            public string maskName2 { get; private set; }

            /// <summary>
            /// Shared by all builders and replaced only by InitializeNames, so every person built
            /// afterwards uses the new district's chances and names.
            /// </summary>
            private static PeopleChances chances = PeopleChances.DEFAULT;
            private static NamesDatabase names = new NamesDatabase();

            public static string NameFormat {
                get {
                    return names.names.format;
                }
            }

            public Builder() {
                randomizeSurname = true;
                rank = 0;
                hatType = HatType.CIVIL;
                maskName = "any";
                maskName2 = "none";
            }

            public static void InitializeNames(DistrictsData districtsData) {
                // The first area with a non-empty ISO code decides the names; if no area has one,
                // the "Default" names are loaded.
                string isoCode = "Default";
                if (districtsData != null && districtsData.areas != null) {
                    if (!districtsData.areas.IsNullOrEmpty()) {
                        foreach (DistrictBounds districtBounds in districtsData.areas) {
                            if (!String.IsNullOrEmpty(districtBounds.isoCode)) {
                                isoCode = districtBounds.isoCode;
                                break;
                            }
                        }
                    }
                }
                else {
                    Debug.LogError("PersonDetails InitializeNames prevent NullReferenceException");
                }
                InitializeNames(isoCode);

                // With missing district data the error is logged, the default names still load,
                // and the chances from earlier stay in use.
                if (districtsData != null && districtsData.areas != null) {
                    chances = PeopleChances.CreatePeopleChances(districtsData.areas);
                }
            }
            public static void InitializeNames(string countryIsoCode) {
                names = new NamesDatabase();
                names.Initialize(countryIsoCode);
            }

            public Builder SetName(string name) {
                this.name = name;
                return this;
            }
            public Builder SetSurame(string surname) {
                this.surname = surname;
                return this;
            }
            public Builder SetRace(PeopleEnums.Race race) {
                this.race = race;
                return this;
            }
            public Builder SetAge(PeopleEnums.Age age) {
                this.age = age;
                return this;
            }
            public Builder SetGender(PeopleEnums.Sex sex) {
                this.sex = sex;
                return this;
            }
            public Builder SetRank(int rank) {
                this.rank = rank;
                return this;
            }
            public Builder SetCriminal(bool isCriminal) {
                this.isCriminal = isCriminal;
                return this;
            }
            public Builder SetPhoto(string id) {
                // Resolves the face for the id at once; RandomizePhoto repeats this call if the
                // name comes back empty.
                this.photoName = FacesDatabase.instance.RandomizeFaceById(id);
                this.photoId = id;
                return this;
            }
            [UsedImplicitly]
            public Builder SetHatIfNull(HatType type) {
                // Only fills a civil or empty hat slot, so a team hat set by an earlier call is
                // kept.
                if (hatType == HatType.CIVIL || hatType == HatType.NONE) {
                    hatType = type;
                }
                return this;
            }

            [UsedImplicitly]
            public Builder WithoutHat() {
                hatType = HatType.NONE;
                return this;
            }

            public Builder WithoutSurname() {
                randomizeSurname = false;
                return this;
            }

            public Builder SetMaskName(string name) {
                maskName = name;
                return this;
            }

            public Builder SetMaskName2(string name2) {
                maskName2 = name2;
                return this;
            }

            public PersonDetails Build() {
                // A custom person returns the campaign's stored instance itself, skipping every
                // roll below and ignoring any builder values; if that lookup gives null, a random
                // person is built instead.
                if (customPersonDetails != PeopleEnums.CustomPersonDetails.NONE) {
                    PersonDetails customDetails = GetSpecialPerson(customPersonDetails);
                    if (customDetails != null) {
                        return customDetails;
                    }
                }

                // Order matters: age, gender and race must be fixed before AppearanceType is made
                // from them, the photo is chosen from that appearance, and the names need the
                // final sex.
                RandomizeAge();
                RandomizeGender();
                RandomizeRace();
                // The int overload of Random.Range excludes the upper bound, so the voice set
                // index runs from 0 to VoiceSetAmount - 1.
                appearance = new AppearanceType(age, race, sex, isCriminal, UnityEngine.Random.Range(0, RadioMessageLibrary.VoiceSetAmount));
                RandomizePhoto();
                
                if (String.IsNullOrEmpty(name)) {
                    name = RandomName(sex);
                }
                // WithoutSurname leaves the surname null, and string.Format in the constructor
                // renders a null argument as empty.
                if (String.IsNullOrEmpty(surname) && randomizeSurname) {
                    surname = RandomSurname(sex);
                }

                return new PersonDetails(this);
            }

            void RandomizeRace() {
                if (race == PeopleEnums.Race.NONE) {
                    // The chances are cumulative thresholds on one roll: with White 0.6 and Afam
                    // 0.8, a roll of 0.7 gives AFAM and a roll of 0.9 gives ASIAN.
                    float percentualRace = UnityEngine.Random.value;
                    if (percentualRace < chances.White) {
                        race = PeopleEnums.Race.WHITE;
                    }
                    else if (percentualRace < chances.Afam) {
                        race = PeopleEnums.Race.AFAM;
                    }
                    else {
                        race = PeopleEnums.Race.ASIAN;
                    }
                }
            }

            void RandomizeAge() {
                if (age == PeopleEnums.Age.NONE) {
                    // Uses the same cumulative scheme: below Child is CHILD, then below Teen is
                    // TEEN, below Old is OLD, and anything left is ADULT.
                    float ageRandom = UnityEngine.Random.value;
                    if (ageRandom < chances.Child) {
                        age = PeopleEnums.Age.CHILD;
                    }
                    else if (ageRandom < chances.Teen) {
                        age = PeopleEnums.Age.TEEN;
                    }
                    else if (ageRandom < chances.Old) {
                        age = PeopleEnums.Age.OLD;
                    }
                    else {
                        age = PeopleEnums.Age.ADULT;
                    }
                }
            }

            void RandomizeGender() {
                if (sex == PeopleEnums.Sex.NONE) {
                    float gender = UnityEngine.Random.value;
                    if (gender < chances.Female) {
                        sex = PeopleEnums.Sex.FEMALE;
                    }
                    else {
                        sex = PeopleEnums.Sex.MALE;
                    }
                }
            }

            void RandomizePhoto() {
                if (!String.IsNullOrEmpty(photoId) && String.IsNullOrEmpty(photoName)) {
                    SetPhoto(photoId);
                }

                // Without a faces database the photo becomes "default" and the method returns
                // before the hat roll, so such a person never gets a civil hat.
                if (String.IsNullOrEmpty(photoName)) {
                    if (FacesDatabase.instance == null) {
                        photoName = "default";
                        Debug.LogWarning("No faces database initialized");
                        return;
                    }
                    photoName = FacesDatabase.instance.RandomizeFace(appearance);
                }

                // A civil hat is rolled only for someone who isn't a child or a criminal, still
                // has the civil slot, has no hat name yet, and rolls below chances.Hat.
                if (hatType == HatType.CIVIL && age != PeopleEnums.Age.CHILD && !isCriminal && String.IsNullOrEmpty(hatName) && Random.value < chances.Hat && FacesDatabase.instance != null) {
                    hatName = FacesDatabase.instance.RandomizeCivilHat();
                }
            }

            public static string RandomName(PeopleEnums.Sex gender) {
                if (names.names == null) {
                    Debug.LogWarning("Names databse not initialized");
                    return "[name]";
                }
                if (gender == PeopleEnums.Sex.MALE) {
                    return names.names.maleNames.RandomElement();
                }
                if (gender == PeopleEnums.Sex.FEMALE) {
                    return names.names.femaleNames.RandomElement();
                }
                Debug.LogWarningFormat("Can't find name for unspecified gender - assuming male");
                return names.names.maleNames.RandomElement();
            }

            public static string RandomSurname(PeopleEnums.Sex gender) {
                if (names.names == null) {
                    Debug.LogWarning("Names databse not initialized");
                    return "[surname]";
                }
                // Female surnames fall back to the male list when the database has none.
                if (gender == PeopleEnums.Sex.FEMALE && !names.names.femaleSurnames.IsNullOrEmpty()) {
                    return names.names.femaleSurnames.RandomElement();
                }
                return names.names.maleSurnames.RandomElement();
            }

            /// <summary>
            /// Returns the reference held in the level's campaign data, not a copy, so later
            /// changes to that person's hat, masks or rank also show up in the campaign data.
            /// </summary>
            private PersonDetails GetSpecialPerson(PeopleEnums.CustomPersonDetails customPersonDetails) {
                PersonDetails customPersonDetail;
                switch (customPersonDetails) {
                    case PeopleEnums.CustomPersonDetails.DAUGHTER:
                        customPersonDetail = LevelDataHelper.GetLevelData().campaignData.daughter;
                        break;
                    case PeopleEnums.CustomPersonDetails.WIFE:
                        customPersonDetail = LevelDataHelper.GetLevelData().campaignData.wife;
                        break;
                    
                    default:
                        // NONE is the normal no-custom case and returns null quietly; any other
                        // unmapped value logs an error.
                        if (customPersonDetails != PeopleEnums.CustomPersonDetails.NONE) {
                            Debug.LogErrorFormat("Custom person details: {0} is not handel in GetSpecialPerson function", customPersonDetails);
                        }
                        return null;
                }

                if (customPersonDetail == null) {
                    Debug.LogErrorFormat("Person details of {0} is null", customPersonDetails);
                    return null;
                }
                
                return customPersonDetail;
            }
        }

        public readonly AppearanceType appearance;
        public readonly string name = String.Empty;
        public readonly string surname = String.Empty;
        public readonly string fullName = String.Empty;
        public readonly string photoName;
        public readonly string photoId;

        public HatType hatType;
        public HatType previousHatType;
        public MaskType maskType;
        public readonly string hatName;

        /// <summary>
        /// Sprite caches marked fsIgnore are left out of serialization and rebuilt on first access
        /// from photoId, photoName and the mask names.
        /// </summary>
        [fsIgnore] private Sprite photo;

        /// <summary>
        /// Set on the first Hat read; afterwards, a person without a hat name skips the civil
        /// lookup and gets the team hat for hatType.
        /// </summary>
        private bool hatChecked;

        /// <summary>
        /// True while gear controls the hat; while it is set, the Hat setter only records
        /// previousHatType and doesn't change hatType.
        /// </summary>
        private bool isGearHatEquipped;

        public string maskName;
        [fsIgnore] private Sprite maskSprite;
        public string maskName2;
        [fsIgnore] private Sprite maskSprite2;

        private PersonDetails() {}

        private PersonDetails(Builder builder) {
            name = builder.name;
            surname = builder.surname;
            // fullName is fixed here using the format of the names database loaded at build time;
            // changing names later doesn't reformat it.
            fullName = String.Format(Builder.NameFormat, name, surname);
            photoName = builder.photoName;
            photoId = builder.photoId;

            hatType = builder.hatType;
            hatName = builder.hatName;
            Rank = builder.rank;
            appearance = builder.appearance;

            maskName = builder.maskName;
            maskName2 = builder.maskName2;
        }

        public string FullName {
            get { return fullName; }
        }

        public int Rank { get; private set; }

        [fsIgnore]
        public Sprite Photo {
            get {
                if (photo == null) {
                    // A face chosen by id is fetched by id and name; otherwise the face is found
                    // in the sets that match the appearance.
                    photo = photoId != null ? FacesDatabase.instance.GetFaceById(photoId, photoName) : FacesDatabase.instance.GetFaceFromSets(appearance, photoName);
                }
                return photo;
            }
        }

        [fsIgnore]
        public HatSprite Hat {
            get {
                // A civil slot with no rolled hat name yields a HatSprite with no sprite.
                if (hatType == HatType.CIVIL && String.IsNullOrEmpty(hatName)) {
                    return new HatSprite(HatType.CIVIL, null);
                }
                
                if (hatChecked && String.IsNullOrEmpty(hatName)) {
                    return new HatSprite(hatType, FacesDatabase.instance.GetTeamMemberHat(hatType));
                }

                hatChecked = true;
                // On the first read, a team hat type is stored as previousHatType unless one is
                // already recorded, so TryToSetPreviousHat can restore it; a named civil hat and
                // NONE go through GetCivilHat by name.
                if (hatType != HatType.CIVIL && hatType != HatType.NONE) {
                    if (previousHatType != HatType.NONE) {
                        return new HatSprite(hatType, FacesDatabase.instance.GetTeamMemberHat(hatType));
                    }
                    previousHatType = hatType;
                }
                else {
                    return new HatSprite(hatType, FacesDatabase.instance.GetCivilHat(hatName));
                }
               
                return new HatSprite(hatType, FacesDatabase.instance.GetTeamMemberHat(hatType));
            }
            set {
                // previousHatType always takes the new value, but hatType changes only when no
                // gear hat is equipped, so a gear hat stays shown and the new value comes back
                // later through TryToSetPreviousHat.
                previousHatType = value.hatType;
                if (!isGearHatEquipped) {
                    hatType = value.hatType;
                }
            }
        }

        [fsIgnore]
        public Sprite MaskSprite {
            get {
                // The primary mask is resolved once. "none" leaves it empty. A null, empty or
                // "any" name lets the database pick, and the chosen name is stored so later reads
                // stay the same. Any other name is looked up directly.
                if (maskSprite == null) {
                    if (maskName == null || maskName != "none") {
                        if (String.IsNullOrEmpty(maskName) || maskName == "any") {
                            maskName = FacesDatabase.instance.GetMaskName(this, out maskSprite);
                        }
                        else {
                            maskSprite = FacesDatabase.instance.GetMaskFromName(maskName);
                        }
                    }
                }
                // Without the MASKS content the primary mask is hidden, and the second mask is
                // returned only if it has already been loaded, because this branch tests the field
                // instead of calling MaskSprite2.
                if (DLCInfo.MASKS) {
                    return maskSprite;
                }
                else {
                    if (maskSprite2 != null) {
                        return MaskSprite2; 
                    }
                    else {
                        return null;
                    }
                }
            }
        }
        
        [fsIgnore]
        public Sprite MaskSprite2 {
            get {
                
                if (maskSprite2 == null && maskName2 != "none" && !String.IsNullOrEmpty(maskName2)) {
                    // The out argument of GetMaskName writes into maskSprite, replacing the
                    // primary mask's cached sprite; the second sprite is then loaded by the
                    // returned name.
                    if (maskName2 == "any") {
                        maskName2 = FacesDatabase.instance.GetMaskName(this, out maskSprite);
                        maskSprite2 = FacesDatabase.instance.GetMaskFromName(maskName2);
                    }
                    else {
                        maskSprite2 = FacesDatabase.instance.GetMaskFromName(maskName2);
                    }
                }
                return maskSprite2;
            }
        }

        public void SetGearMask(MaskType maskType) {
            // Clearing the cached sprite makes the next MaskSprite2 read load the mask named after
            // the enum value.
            maskSprite2 = null;
            this.maskType = maskType;
            maskName2 = maskType.ToString();
        }
        
        public void SetGearHat(HatType hatType) {
            // The pre-gear hat is saved only for the first gear hat, so equipping a second gear
            // hat still restores the person's own hat.
            if (!isGearHatEquipped) {
                previousHatType = this.hatType;
            }
            isGearHatEquipped = true;
            this.hatType = hatType;
            // GetMaskName receives this instance after hatType changes, so the mask choice is
            // redone for the new hat and maskSprite is refreshed through the out argument.
            maskName = FacesDatabase.instance.GetMaskName(this, out maskSprite);
        }

        public void TryToSetPreviousHat() {
            // With no previous hat recorded, nothing changes and the gear hat stays equipped.
            if (previousHatType != HatType.NONE) {
                isGearHatEquipped = false;
                hatType = previousHatType;
                maskName = FacesDatabase.instance.GetMaskName(this, out maskSprite);
            }
        }

        public void SetRank(int rank) {
            Rank = rank;
        }
    }
}
