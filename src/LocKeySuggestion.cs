using System;

// 로컬리제이션 키 자동완성 구현중지. 

[AttributeUsage(AttributeTargets.Field)]
public class LocKeySuggestion : Attribute
{
    /// <summary>
    /// The arguments are accepted and not stored.
    /// </summary>
    public LocKeySuggestion(string prefix, string infix, string postfix)
    {

    }
}
