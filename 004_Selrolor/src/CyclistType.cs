// "speciality" column of the cyclists sheet; CyclistTypeMethods.ToInt counts from SPRINTER
public enum CyclistType
{
    UNKNOWN = 0,
    SPRINTER = 1,
    CLIMBER = 2,
    ROULEUR = 3,
    BAROUDEUR = 4
}
