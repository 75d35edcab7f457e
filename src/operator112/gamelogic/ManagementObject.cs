/*
 * Describes a buyable game object: a string Id, display name, description, category, price and an
 * icon that is loaded lazily. Equality and hashing use only Id, so two instances with the same Id
 * compare equal and hash alike. Instances are assembled through the nested generic builder. Its
 * setters store values in protected fields and return the concrete builder so calls can be
 * chained, and each concrete builder's Build creates the object from those fields.
 */
using System;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.util;
using FullSerializer;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Xml.Serialization;
using LocalizationEditor;

namespace com.drarezo.operator112.gamelogic
{
    public class ManagementObject : IBuyable, IEquatable<ManagementObject>
    {
        /// <summary>
        /// Category of an object. TranslatedType lowercases the member name to form a text key, so
        /// renaming a member changes its key, for example FIRE becomes
        /// "text.descriptions.objectType_fire".
        /// </summary>
        public enum ObjectType
        {
            NONE,
            POLICE,
            MEDICAL,
            FIRE,
            ARMY,
            DISPATCHER,
            CIVILIAN,
        }

        [XmlAttribute]
        public string Id { get; protected set; }

        [XmlAttribute]
        public string Name { get; protected set; }

        [XmlAttribute]
        public string Description { get; protected set; }

		[XmlAttribute]
		public ObjectType Type { get; protected set; }

        [XmlAttribute]
        public int Price { get; protected set; }

        [XmlAttribute]
        public string IconName { get; protected set; }

        /// <summary>
        /// Marked fsIgnore, so FullSerializer skips this field. After loading it is null and the
        /// Icon getter fetches the sprite again.
        /// </summary>
        [XmlAttribute]
        [fsIgnore]
        private Sprite icon;
        public Sprite Icon
        {
            get
            {
                // The first read asks GameContent for the sprite and caches it. If the lookup
                // returns null, the next read tries again.
                if (this.icon == null) {
                    this.icon = GameContent.instance.GetSprite (this);
                }
                return this.icon;
            }
            protected set
            {
                this.icon = value;
            }
        }

		public static string TranslatedType( ObjectType type ) {
			return LEManager.Get ("text.descriptions.objectType_"+type.ToString ().ToLower () );
		}
		/// <summary>
		/// Throws a NullReferenceException when Description is null.
		/// </summary>
		public string GetToolTip {
			get {
				return Description.ToUpper ();
			}
		}
        public bool Equals(ManagementObject other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Only Id decides equality, and two objects whose Ids are both null also count as
            // equal.
            return string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance through this overload. The typed Equals above compares only Ids and can
            // still call them equal.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((ManagementObject)obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which matches Equals treating two null Ids as equal.
            return (Id != null ? Id.GetHashCode() : 0);
        }

        /// <summary>
        /// Self-referencing generic builder: TBuilder must be the deriving builder class itself, so
        /// each chained setter returns the concrete type and its extra setters stay reachable.
        /// </summary>
        public abstract class ManagementObjectBuilder
            <TManagementObject, TBuilder>
            where TManagementObject : ManagementObject
            where TBuilder : ManagementObjectBuilder
            <TManagementObject, TBuilder>
        {
            private readonly TBuilder builderInstance;

            public ManagementObjectBuilder()
            {
                // The cast through object succeeds only when the runtime builder is a TBuilder. A
                // class that passes some other TBuilder fails here with an InvalidCastException at
                // construction.
                builderInstance = (TBuilder) (object) this;
            }

            protected string id;
            protected string name;
            protected string description;
            protected ObjectType type;
            protected int price;
            protected Sprite icon;
            protected string iconName;

            public TBuilder SetId(string id)
            {
                this.id = id;
                return builderInstance;
            }

            public TBuilder SetName(string name)
            {
                this.name = name;
                return builderInstance;
            }

            public TBuilder SetDescription(string description)
            {
                this.description = description;
                return builderInstance;
            }

			public TBuilder SetType(ObjectType type)
            {
                this.type = type;
                return builderInstance;
            }

            public TBuilder SetPrice(int price)
            {
                this.price = price;
                return builderInstance;
            }

            public TBuilder SetIcon(Sprite icon)
            {
                this.icon = icon;
                // iconName follows the sprite's name. Passing null clears icon but leaves any
                // earlier iconName in place.
                if (icon != null) {
                    this.iconName = icon.name;
                }
                return builderInstance;
            }

			public abstract TManagementObject Build();
		}
	}
}
