/*
 * Represents a person on an incident site with a weapon name and icon, hit points, and details
 * assembled through a builder that is discarded once built.
 */
using UnityEngine;
using com.drarezo.operator112.gamelogic.expressions;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.people;
namespace com.drarezo.operator112.gamelogic.incidents {
    public class IncidentPerson : IncidentOnsiteItem {
        #region Variables
        public string weapon;
        public Sprite weaponIcon;
        public PersonDetails personDetails;
        public float hp;
        public PersonDetails.Builder personBuilder;
        #endregion

        /// <summary>
        /// New people start with 100 hp and a builder preset to adult age; callers adjust the
        /// builder before calling BuildPersonDetails.
        /// </summary>
        public IncidentPerson() {
            hp = 100;
            personBuilder = new PersonDetails.Builder().SetAge(PeopleEnums.Age.ADULT);
        }

        #region Virtual method
        /// <summary>
        /// Builds the person's detail after setting all attributes.
        /// </summary>
        public virtual void BuildPersonDetails() {
            personDetails = personBuilder.Build();
            // The builder is dropped after building, so a second call would dereference null.
            personBuilder = null;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Queues the incident mail found by id, built with this person, and always returns false.
        /// </summary>
        [ScriptCallable]
        public bool SendMail(string id) {
            LevelDataHelper.AddMail(Mails.Incidents.MailById(id, this));
            return false;
        }

        #endregion
    }
}
