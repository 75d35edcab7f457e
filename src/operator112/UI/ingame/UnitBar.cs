/*
 * Draws a squad's capacity as a grid of spawned "UnitBarPart" cells under this transform. It uses
 * one cell per transport seat in a row, or, for water carriers, stacked rows of up to 40.01 water
 * each. SetupCellsForUnit binds a squad: it unsubscribes the previous one, picks the mode,
 * rebuilds the cells and subscribes SetCellFill to the matching squad event, so fills follow seat
 * or water changes. OnDestroy returns the cells and removes both subscriptions.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    public class UnitBar : MonoBehaviour
    {
        public float PartScale = 1;
        public float GapPercent = .1f;

        /// <summary>
        /// With this limit a capacity of 80 needs ceil(80 / 40.01) = 2 rows, and a capacity of 100
        /// needs 3.
        /// </summary>
        const float maxWaterPerBar = 40.01f;

        /// <summary>
        /// Indexed [column, row]: seats mode uses [seats, 1] and water mode uses [1, rows].
        /// </summary>
        UnitBarFill[,] barParts;

        Squad currentSquad;

        /// <summary>
        /// Also decides which event SetupCellsForUnit removes from the previous squad, so it must
        /// still describe that squad until the new one is bound.
        /// </summary>
        UnitBarMode mode;

        public UnitColors UnitColors;

        public void SetCellFill()
        {
            if (currentSquad != null && barParts != null)
            {
                if (mode == UnitBarMode.SEATS)
                {
                    // Cells fill in order up to the number carried, e.g. 4 seats with 2 passengers
                    // give 1, 1, 0, 0.
                    int count = currentSquad.TransportCount;
                    int n = 0;
                    for (int i = 0; i < barParts.GetLength(0); i++)
                    {
                        for (int j = 0; j < barParts.GetLength(1); j++)
                        {
                            float amount = n >= count ? 0.0f : 1.0f;
                            barParts[i, j].SetFill(amount);
                            n++;
                        }
                    }
                }
                else if (mode == UnitBarMode.WATER)
                {
                    // Each full row takes 40.01 from both the amount and the capacity, and the
                    // first partial row is filled relative to the capacity left. With capacity 60
                    // and 50 water, row 0 is full, leaving 9.99 of 19.99, so row 1 shows about
                    // 0.5.
                    float remainingAmount = currentSquad.WaterAmount;
                    float remainingCapacity = currentSquad.VehicleType.WaterCapacity;
                    for (int i = 0; i < barParts.GetLength(1); i++)
                    {
                        float amount;

                        // After a partial row is drawn the remaining amount is zero, so every
                        // later row is empty.
                        if (remainingAmount == 0.0f)
                        {
                            amount = 0.0f;
                        }
                        else if (remainingAmount >= maxWaterPerBar)
                        {
                            amount = 1f;
                            remainingAmount -= maxWaterPerBar;

                            remainingCapacity -= maxWaterPerBar;
                        }
                        else
                        {
                            amount = remainingAmount / remainingCapacity;
                            remainingAmount = 0.0f;
                        }

                        barParts[0, i].SetFill(amount);
                    }


                }
            }

        }

        private void setMaterialFillAmount(float fill)
        {
        }

        public void SetupCellsForUnit(Squad newSquad)
        {
            if (mode == UnitBarMode.SEATS)
            {
                if (currentSquad != null)
                {
                    currentSquad.OnTransportSeatChanged -= SetCellFill;
                    currentSquad = null;
                }
            }
            else if (mode == UnitBarMode.WATER)
            {
                if (currentSquad != null)
                {
                    currentSquad.OnWaterAmountChanged -= SetCellFill;
                    currentSquad = null;
                }
            }

            currentSquad = newSquad;

            if (currentSquad != null)
            {
                // A vehicle with seats is shown in seats mode even if it also carries water; with
                // neither, no cells are rebuilt and no event is subscribed.
                int transportSeats = currentSquad.VehicleType.TransportSeats;
                float waterCapacity = currentSquad.VehicleType.WaterCapacity;
                if (transportSeats > 0)
                {
                    // mode must be set before SetupCells, which picks sizes and colours by it.
                    mode = UnitBarMode.SEATS;
                    SetupCells(transportSeats, 1, PartScale, PartScale);

                    if (currentSquad != null)
                    {
                        currentSquad.OnTransportSeatChanged += SetCellFill;
                    }
                }
                else if (waterCapacity > 0)
                {
                    mode = UnitBarMode.WATER;
                    // Water rows are ten times as wide as they are tall.
                    SetupCells(1, Mathf.CeilToInt(waterCapacity / maxWaterPerBar), PartScale * 10, PartScale);

                    if (currentSquad != null)
                    {
                        currentSquad.OnWaterAmountChanged += SetCellFill;
                    }
                }

            }

            // Draws the current state at once instead of waiting for the next squad event; it does
            // nothing when the squad is null.
            SetCellFill();
        }

        void SetupCells(int w, int h, float width, float height)
        {
            // The distance between the centres of the first and last cells, used to centre the
            // grid; e.g. 3 cells of width 1 with a 0.1 gap span 2.2.
            float totalWidth = (w - 1) * (1.0f + GapPercent) * width;
            float totalHeight = (h - 1) * (1.0f + GapPercent) * height;

            DespawnAll();

            barParts = new UnitBarFill[w, h];

            for (int i = 0; i < w; ++i)
            {
                for (int j = 0; j < h; ++j)
                {
                    GameObject part = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn("UnitBarPart");
                    // Passing false keeps the prefab's local values under this transform.
                    part.transform.SetParent(transform, false);

                    UnitBarFill fill = part.GetComponent<UnitBarFill>();

                    if (mode == UnitBarMode.SEATS)
                    {
                        fill.SetSize(new Vector2(width, height));
                        fill.SetColor(UnitColors.seatsBarColor);
                        // Continuing that example, the cells sit at x = -1.6, -0.5 and 0.6.
                        part.transform.localPosition = new Vector3(-totalWidth / 2.0f + i * width * (1.0f + GapPercent) - width / 2,
                            -totalHeight / 2.0f + j * height * (1.0f + GapPercent),
                            0);
                    }
                    else if (mode == UnitBarMode.WATER)
                    {
                        float sizeX = width;
                        fill.SetColor(UnitColors.waterBarColor);

                        // Every row except the last is full width. The last row, which is also the
                        // only row when there is just one, is sized by its share of 40.01.
                        if (j < h - 1)
                        {
                            fill.SetSize(new Vector2(width, height));
                        }
                        else
                        {
                            float waterCapacity = currentSquad.VehicleType.WaterCapacity;
                            // With capacity 60 the last row holds 19.99 of 40.01, about 0.5; its
                            // square root, 0.71, times a width of 10 gives 7.1.
                            float wtAmount = (waterCapacity - j * maxWaterPerBar) / maxWaterPerBar;

                            float wt2 = Mathf.Pow(wtAmount, 0.5f);

                            sizeX = wt2 * width;
                            if (sizeX > 4)
                            {
                                // Mathf.Lerp clamps its factor to 1, so any width of 6 or more
                                // becomes exactly 4, while 5 becomes about 4.17.
                                sizeX = Mathf.Lerp(sizeX, 4, (sizeX / 6));
                            }

                            fill.SetSize(new Vector2(sizeX, height));
                        }

                        if (h != 1 && sizeX != width)
                        {
                            // Rows are centred horizontally on their own width and stacked
                            // downward from the top.
                            part.transform.localPosition = new Vector3(-sizeX / 2.0f,
                            totalHeight / 2.0f - j * height * (1.0f + GapPercent),
                            0);
                        }
                        else
                        {
                            part.transform.localPosition = new Vector3(-sizeX / 2.0f,
                            totalHeight / 2.0f - j * height * (1.0f + GapPercent),
                            0);
                        }
                    }

                    barParts[i, j] = fill;
                }
            }
        }

        void OnDestroy()
        {
            // Both events are removed whatever the mode; removing a handler that was never added
            // has no effect.
            DespawnAll();

            if (currentSquad != null)
            {
                currentSquad.OnTransportSeatChanged -= SetCellFill;
                currentSquad.OnWaterAmountChanged -= SetCellFill;
                currentSquad = null;
            }
        }

        void DespawnAll()
        {
            if (barParts != null)
            {
                for (int i = 0; i < barParts.GetLength(0); ++i)
                {
                    for (int j = 0; j < barParts.GetLength(1); ++j)
                    {
                        // Parts go back through PrefabsDatabase.Despawn instead of being
                        // destroyed.
                        PrefabsDatabase.Despawn(barParts[i, j].gameObject);
                    }
                }
            }

            barParts = null;
        }
    }
}
