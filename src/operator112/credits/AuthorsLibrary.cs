/*
 * Asset listing, in display order, the people shown one at a time in the authors credits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.credits
{
    [CreateAssetMenu(fileName = "CreditsPersonLibrary", menuName = "ScriptableObjects/CreditsPersonLibrary")]
    public class AuthorsLibrary : ScriptableObject
    {
        public List<CreditPerson> creditPersons;
    }
}
