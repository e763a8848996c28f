namespace Common
{
    // Type of powerup
    public enum PowerType { None, Active, Automatic }
}
