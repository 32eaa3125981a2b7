/*
 * Declares the area kinds and the three building size classes.
 */
namespace Bralara.Field
{
    public enum AreaType { Building, Town }

    public enum BuildingSizeClass { Small, Medium, Large }
}
