/*
 * Declares a building type with no members of its own, so it behaves as a plain Building.
 */
using Verse;

namespace UtilityPsycasts
{
    public class Building_ThornWall : Building
    {
    }
}
