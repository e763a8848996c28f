using UnityEngine;

/// <summary>
/// Copies a property (or field) of a source script to a property of a target script, e.g. a
/// DataProvider value into a UILabel's text.
/// </summary>
public class PropertyBinding : MonoBehaviour
{
    public Component source;
    public string sourceProperty;
    public Component target;
    public string targetProperty;

    public void UpdateTarget()
    {
        object value = Read(source, sourceProperty);
        var property = target.GetType().GetProperty(targetProperty);
        if (property != null)
        {
            property.SetValue(target, property.PropertyType == typeof(string) && value != null ? value.ToString() : value);
        }
        else
        {
            var field = target.GetType().GetField(targetProperty);
            field.SetValue(target, field.FieldType == typeof(string) && value != null ? value.ToString() : value);
        }
    }

    private static object Read(Component component, string name)
    {
        var property = component.GetType().GetProperty(name);
        return property != null ? property.GetValue(component) : component.GetType().GetField(name).GetValue(component);
    }
}
