/*
 * Scene singleton that indexes face, hat, mask and rank sprites and hands them out by name. At
 * startup it fills two face pools from serialized atlases and mod content in CustomFaces: one
 * keyed by AppearanceType and one keyed by string id. It also picks the team member hat provider.
 * Callers draw a sprite name with a Randomize method, store that string, and later turn it back
 * into a sprite with the matching Get method for the same appearance or id. DEFAULT_FACE_ID
 * resolves to the fallback face.
 */
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.operator112.managers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.U2D;

namespace com.drarezo.operator112.gamelogic.people
{
    public class FacesDatabase : MonoBehaviourSingleton<FacesDatabase>
    {
        public const string DEFAULT_FACE_ID = "default";

        [SerializeField] private Sprite defualtFace;
        [SerializeField] private List<FacesSet> facesSets;
        [SerializeField] private List<FacesById> facesById;
        [SerializeField] private List<HatsProviders> hatsProviderses;
        private HatProvider teamMemberHats;

        [SerializeField] private SpriteAtlas civilHatsAtlas;
        [SerializeField] private MasksSprites masksSprites;
        [SerializeField] private List<Sprite> rankSprites;

        /// <summary>
        /// Keys compare by age, race, sex and criminal flag only, so sets that differ only in voice
        /// set share one list.
        /// </summary>
        private Dictionary<AppearanceType, List<Sprite>> appearanceFaces = new Dictionary<AppearanceType, List<Sprite>>();
        private Dictionary<string, List<Sprite>> idFaces = new Dictionary<string, List<Sprite>>();
        private List<Sprite> civilHats = new List<Sprite>();



        /// <summary>
        /// Order matters: hatsProviderses[0] is read before mod country hats are appended, so the
        /// list needs at least one serialized entry. The default provider is also passed to
        /// CustomFaces.LoadHats before a mod default may replace it.
        /// </summary>
        protected override void InitializeSingleton()
        {
            base.InitializeSingleton();
            facesSets.ForEach(f => AddFacesSet(f));
            facesById.ForEach(f => AddFacesById(f));
            AddFacesFromMods();
            AddCivilHats();

            teamMemberHats = hatsProviderses[0].hatScriptableObject;
            CustomFaces.LoadHats(teamMemberHats);
            if (CustomFaces.defaultHatProvider != null)
            {
                teamMemberHats = CustomFaces.defaultHatProvider;
            }
            if (!CustomFaces.countryHats.IsNullOrEmpty())
            {
                hatsProviderses.AddRange(CustomFaces.countryHats);
            }
        }

        /// <summary>
        /// Atlases with equal appearances are merged into one list by appending their sprites.
        /// </summary>
        public void AddFacesSet(FacesSet faces)
        {
            if (appearanceFaces.ContainsKey(faces.appearance))
            {
                Sprite[] sprites = new Sprite[faces.atlas.spriteCount];
                faces.atlas.GetSprites(sprites);
                appearanceFaces[faces.appearance].AddRange(sprites);
            }
            else
            {
                Sprite[] sprites = new Sprite[faces.atlas.spriteCount];
                faces.atlas.GetSprites(sprites);
                appearanceFaces.Add(faces.appearance, new List<Sprite>(sprites));
            }
        }

        private void AddFacesById(FacesById faces)
        {
            if (idFaces.ContainsKey(faces.id))
            {
                Sprite[] sprites = new Sprite[faces.atlas.spriteCount];
                faces.atlas.GetSprites(sprites);
                idFaces[faces.id].AddRange(sprites);
            }
            else
            {
                Sprite[] sprites = new Sprite[faces.atlas.spriteCount];
                faces.atlas.GetSprites(sprites);
                idFaces.Add(faces.id, new List<Sprite>(sprites));
            }
        }

        /// <summary>
        /// Mod face lists are appended to an existing id's pool. For a new id, the mod's list
        /// object itself becomes the pool, so later additions to that id change it too.
        /// </summary>
        private void AddFacesFromMods()
        {
            foreach (var faceList in CustomFaces.faces)
            {
                if (idFaces.ContainsKey(faceList.Key))
                {
                    idFaces[faceList.Key].AddRange(faceList.Value);
                }
                else
                {
                    idFaces.Add(faceList.Key, faceList.Value);
                }
            }
        }

        private void AddCivilHats()
        {
            Sprite[] sprites = new Sprite[civilHatsAtlas.spriteCount];
            civilHatsAtlas.GetSprites(sprites);
            civilHats.AddRange(sprites);
        }

        /// <summary>
        /// Scans every provider and keeps the last one whose id equals the first district's
        /// CountryIso. Mod country hats appended in InitializeSingleton therefore win over a
        /// serialized entry with the same id; with no match, the current provider stays.
        /// </summary>
        public void InitializeHatProvider()
        {
            foreach (var item in hatsProviderses)
            {
                if (item.id.Equals(GameManager.instance.CityArea.Districts[0].CountryIso))
                {
                    teamMemberHats = item.hatScriptableObject;
                }
            }
        }

        /// <summary>
        /// Out-of-range ranks clamp to the ends: with five sprites, rank 7 gives index 4 and rank
        /// -1 gives index 0.
        /// </summary>
        public Sprite GetRankSprite(int rank)
        {
            rank = Mathf.Clamp(rank, 0, rankSprites.Count - 1);
            return rankSprites[rank];
        }

        /// <summary>
        /// Returns the exact set for the appearance; for a criminal with no set of its own, the set
        /// of its non-criminal twin; otherwise null.
        /// </summary>
        public List<Sprite> GetSet(AppearanceType appearance)
        {
            if (appearanceFaces.ContainsKey(appearance))
            {
                return appearanceFaces[appearance];
            }
            if (appearance.IsCriminal && appearanceFaces.ContainsKey(appearance.NonCriminalVersion))
            {
                return appearanceFaces[appearance.NonCriminalVersion];
            }
            return null;
        }

        /// <summary>
        /// Returns the name of a random sprite in the set, which GetFaceFromSets resolves against
        /// the same set; DEFAULT_FACE_ID is returned when the set is missing.
        /// </summary>
        public string RandomizeFace(AppearanceType appearance)
        {
            var set = GetSet(appearance);
            if (set.IsNullOrEmpty())
            {
                Debug.LogWarning($"Missing faces set for: {appearance}. Using default");
                return DEFAULT_FACE_ID;
            }
            return set.RandomElement().name;
        }

        public Sprite GetFaceFromSets(AppearanceType appearance, string name)
        {
            // The default id is checked first, so a stored default name never searches the sets.
            if (name == DEFAULT_FACE_ID) return defualtFace;
            var set = GetSet(appearance);
            if (set.IsNullOrEmpty())
            {
                Debug.LogWarning($"Missing faces set for: {appearance}. Using default");
                return defualtFace;
            }
            // The first sprite with the exact name wins; an unknown name yields the fallback face.
            return set.Where((Sprite s) => s.name == name).DefaultIfEmpty(defualtFace).First();
        }

        public string RandomizeFaceById(string id)
        {
            if (!idFaces.ContainsKey(id))
            {
                Debug.LogWarning($"Missing faces with id: {id}. Using default");
                return DEFAULT_FACE_ID;
            }
            return idFaces[id].RandomElement().name;
        }

        public Sprite GetFaceById(string id, string name)
        {
            if (!idFaces.ContainsKey(id))
            {
                Debug.LogWarning($"Missing faces with id: {id}. Using default");
                return defualtFace;
            }

            return idFaces[id].Where((Sprite s) => s.name == name).DefaultIfEmpty(defualtFace).First();
        }

        /// <summary>
        /// Returns null when the civil hats atlas held no sprites; GetCivilHat turns a drawn name
        /// back into a sprite.
        /// </summary>
        public string RandomizeCivilHat()
        {
            if (civilHats.IsNullOrEmpty())
                return null;
            else
                return civilHats.RandomElement().name;
        }

        public Sprite GetCivilHat(string hatName)
        {
            // Returns null when no civil hat carries that name.
            return civilHats.Where(s => s.name == hatName).FirstOrDefault();
        }

        public Sprite GetTeamMemberHat(HatType hatType)
        {
            return teamMemberHats.GetHat(hatType);
        }

        public string GetMaskName(PersonDetails person, out Sprite sprite)
        {
            return masksSprites.GetMaskName(person, out sprite);
        }

        public Sprite GetMaskFromName(string name)
        {
            return masksSprites.GetMaskFromName(name);
        }
    }
}
