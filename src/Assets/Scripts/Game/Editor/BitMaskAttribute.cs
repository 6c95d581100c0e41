using UnityEngine;

//Shows an enum field as a bit mask in the inspector
public class BitMaskAttribute : PropertyAttribute
{
    public System.Type propType;

    public BitMaskAttribute(System.Type enumType)
    {
        propType = enumType;
    }
}
