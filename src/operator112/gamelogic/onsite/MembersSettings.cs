/*
 * Builds fixed tables of float values keyed by integers for seven member kinds, with a priority
 * table and an efficiency table for each kind. Init runs one setter per kind. The static fields
 * stay null until Init has run, so every reader depends on Init being called first. The doctor
 * tables have no setter of their own; they are derived inside SetMedicalValues from the medical
 * tables, with two efficiency keys overridden. Every table uses the same eighteen keys, 1 to 16,
 * 18 and 20, so any key present for one kind is present for all kinds.
 */
using com.drarezo.utilities.collections;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class MembersSettings
    {
        /// <summary>
        /// The fields are public and static, not readonly, so any code can replace a whole table
        /// after Init.
        /// </summary>
        public static ImmutableDictionary<int, float> policePriorities;
        public static ImmutableDictionary<int, float> policeEfficiencies;
        /// <summary>
        /// Same key set as the police tables. Medical priorities are highest at keys 7 and 8, both
        /// 20.
        /// </summary>
        public static ImmutableDictionary<int, float> medicalPriorities;
        public static ImmutableDictionary<int, float> medicalEfficiencies;
        /// <summary>
        /// Filled only by SetMedicalValues. Calling SetMedicalValues again rebuilds the doctor
        /// tables from the medical tables as they are at that moment.
        /// </summary>
        public static ImmutableDictionary<int, float> doctorPriorities;
        public static ImmutableDictionary<int, float> doctorEfficiencies;
        public static ImmutableDictionary<int, float> firePriorities;
        public static ImmutableDictionary<int, float> fireEfficiencies;
        /// <summary>
        /// Of all eighteen keys, only key 18 is non-zero in the defuse robot tables: 10 for
        /// priority and 5 for efficiency.
        /// </summary>
        public static ImmutableDictionary<int, float> defuseRobotPriorities;
        public static ImmutableDictionary<int, float> defuseRobotEfficiencies;
        public static ImmutableDictionary<int, float> dogPriorities;
        public static ImmutableDictionary<int, float> dogEfficiencies;
        public static ImmutableDictionary<int, float> soldierPriorities;
        public static ImmutableDictionary<int, float> soldierEfficiencies;

        public MembersSettings()
        {
        }

        /// <summary>
        /// The six setters fill disjoint fields, so their order only matters within
        /// SetMedicalValues. Calling Init again replaces every table with a new one.
        /// </summary>
        public static void Init()
        {
            SetPoliceValues();
            SetMedicalValues();
            SetFireValues();
            SetDefuseRobotValues();
            SetDogValues();
            SetSoldierValues();
        }

        /// <summary>
        /// Keys 17 and 19 are never added, here or in any other setter. Key 20 is added between 14
        /// and 15, and for police it repeats the key 14 values: priority 4 and efficiency 0.75.
        /// </summary>
        private static void SetPoliceValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            // Police priorities run from 0 to 12. Key 1 has the highest value, and keys 7 and 8
            // share the next highest, 11.
            tempPriority.Add(1, 12);
            tempPriority.Add(2, 6);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 7);
            tempPriority.Add(5, 5);
            tempPriority.Add(6, 8);
            tempPriority.Add(7, 11);
            tempPriority.Add(8, 11);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 1);
            tempPriority.Add(12, 3);
            tempPriority.Add(13, 2);
            tempPriority.Add(14, 4);
            tempPriority.Add(20, 4);
            tempPriority.Add(15, 10);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 9);
            // The table is assigned only after all eighteen Add calls, so the field never holds a
            // partly filled police table.
            MembersSettings.policePriorities = tempPriority;

            // The local is pointed at a new dictionary instead of reusing the one above. This
            // leaves policePriorities holding the first table, and the efficiency values go only
            // into this second one.
            tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0.5f);
            tempPriority.Add(2, 1);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 1);
            // Efficiencies use a different scale from priorities. Police key 1 has the highest
            // priority, 12, but an efficiency of only 0.5.
            tempPriority.Add(5, 0.2f);
            tempPriority.Add(6, 0.1f);
            tempPriority.Add(7, 0.1f);
            tempPriority.Add(8, 0.1f);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0.3f);
            tempPriority.Add(12, 0.5f);
            tempPriority.Add(13, 1);
            tempPriority.Add(14, 0.75f);
            tempPriority.Add(20, 0.75f);
            tempPriority.Add(15, 1);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0.1f);
            MembersSettings.policeEfficiencies = tempPriority;
        }

        /// <summary>
        /// The medical tables must be assigned before the doctor tables are built at the end of
        /// this method. If the two halves were swapped, the doctor tables would be built from null
        /// fields or from the previous Init's tables.
        /// </summary>
        private static void SetMedicalValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 10);
            tempPriority.Add(6, 15);
            tempPriority.Add(7, 20);
            tempPriority.Add(8, 20);
            tempPriority.Add(9, 9);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 1);
            tempPriority.Add(12, 3);
            tempPriority.Add(13, 4);
            tempPriority.Add(14, 2);
            tempPriority.Add(20, 2);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 10);
            tempPriority.Add(18, 0);
            MembersSettings.medicalPriorities = tempPriority;

            tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 1.2f);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 1);
            tempPriority.Add(6, 1);
            tempPriority.Add(7, 1);
            tempPriority.Add(8, 0.25f);
            // Key 9 has efficiency 10, the largest value in any table. Its medical priority, 9, is
            // not the highest.
            tempPriority.Add(9, 10);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0.2f);
            tempPriority.Add(12, 0.2f);
            tempPriority.Add(13, 1);
            tempPriority.Add(14, 0.5f);
            tempPriority.Add(20, 0.5f);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 1);
            tempPriority.Add(18, 0);
            MembersSettings.medicalEfficiencies = tempPriority;

            float medicalTransporter = MembersSettings.medicalEfficiencies[11];
            // Doctor priorities are built from the medical priorities with no overrides, so the
            // two kinds rank the keys the same way.
            MembersSettings.doctorPriorities = new ImmutableDictionary<int, float>(MembersSettings.medicalPriorities);
            // SetValue is chained on the copy. Doctor efficiency for key 8 becomes 1 instead of
            // the medical 0.25, and for key 7 it becomes 2 instead of 1; the other sixteen keys
            // keep the medical values.
            MembersSettings.doctorEfficiencies = new ImmutableDictionary<int, float>(MembersSettings.medicalEfficiencies).SetValue(8, 1).SetValue(7, 2);
        }

        /// <summary>
        /// Fire has the largest priority in any table, 25 at key 11. Key 20 again repeats key 14,
        /// with priority 10 and efficiency 1.
        /// </summary>
        private static void SetFireValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 3);
            tempPriority.Add(6, 12);
            tempPriority.Add(7, 16);
            tempPriority.Add(8, 16);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 25);
            tempPriority.Add(12, 15);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 10);
            tempPriority.Add(20, 10);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.firePriorities = tempPriority;

            tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 1.4f);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0.3f);
            tempPriority.Add(6, 0.1f);
            tempPriority.Add(7, 0.1f);
            tempPriority.Add(8, 0.15f);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            // Keys 11 and 12 share efficiency 1.5 even though their priorities differ, 25 and 15.
            tempPriority.Add(11, 1.5f);
            tempPriority.Add(12, 1.5f);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 1);
            tempPriority.Add(20, 1);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.fireEfficiencies = tempPriority;
        }

        /// <summary>
        /// Every key is added even when its value is 0, so every table has the same eighteen keys.
        /// </summary>
        private static void SetDefuseRobotValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 0);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 0);
            tempPriority.Add(20, 0);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 10);
            MembersSettings.defuseRobotPriorities = tempPriority;

            tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 0);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 0);
            tempPriority.Add(20, 0);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 5);
            MembersSettings.defuseRobotEfficiencies = tempPriority;
        }

        /// <summary>
        /// Dog priorities are non-zero only at keys 1, 14 and 20.
        /// </summary>
        private static void SetDogValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 12);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 0);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 10);
            tempPriority.Add(20, 10);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.dogPriorities = tempPriority;

            tempPriority = new ImmutableDictionary<int, float>();
            // Key 1 has dog priority 12 but efficiency 0, so these two tables are not zero at the
            // same keys.
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 0);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 5);
            // This is the only table where key 20 does not repeat key 14: the dog efficiency is
            // 1.5 here against 5 at key 14.
            tempPriority.Add(20, 1.5f);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.dogEfficiencies = tempPriority;
        }

        /// <summary>
        /// The soldier tables share priority 12 at key 1 with police and dogs. Their non-zero
        /// efficiencies are only at keys 12, 14 and 20.
        /// </summary>
        private static void SetSoldierValues()
        {
            ImmutableDictionary<int, float> tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 12);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 5);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 10);
            tempPriority.Add(20, 10);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.soldierPriorities = tempPriority;

            tempPriority = new ImmutableDictionary<int, float>();
            tempPriority.Add(1, 0);
            tempPriority.Add(2, 0);
            tempPriority.Add(3, 0);
            tempPriority.Add(4, 0);
            tempPriority.Add(5, 0);
            tempPriority.Add(6, 0);
            tempPriority.Add(7, 0);
            tempPriority.Add(8, 0);
            tempPriority.Add(9, 0);
            tempPriority.Add(10, 0);
            tempPriority.Add(11, 0);
            tempPriority.Add(12, 1.2f);
            tempPriority.Add(13, 0);
            tempPriority.Add(14, 1.5f);
            tempPriority.Add(20, 1.5f);
            tempPriority.Add(15, 0);
            tempPriority.Add(16, 0);
            tempPriority.Add(18, 0);
            MembersSettings.soldierEfficiencies = tempPriority;
        }
    }
}
