// Which backend instance the Controller prefab is set up for.
public enum ServerInstanceTypes
{
    test,
    staging,
    production
}
