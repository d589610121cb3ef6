using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 데이터 클래스의 기본
/// 값이 바뀔 때마다 해시를 잠궈두고(LockProperties), 몰래 바뀐 값을 찾아낸다(VerifyProperties).
/// </summary>
[Serializable]
public class MFData
{
    /// <summary>
    /// 등급
    /// </summary>
    public static class Grade
    {
        public const int Common = 2;
        public const int Higher = 3;
        public const int Lengend = 6;
        public const int Red = 6;
        public const int Mythic = 6;
    }

    /// <summary>
    /// 잠궈둔 해시 (저장할 때 같이 기록되어 불러온 뒤에도 검사할 수 있다)
    /// </summary>
    public string hashKey;

    /// <summary>
    /// VerifyAction 중첩 깊이
    /// </summary>
    [NonSerialized]
    int verifyDepth;

    /// <summary>
    /// 검사할 값들로 만든 키
    /// </summary>
    public virtual string GenerateKey()
    {
        return string.Empty;
    }

    /// <summary>
    /// 해시 계산
    /// </summary>
    protected string ComputeHash(byte[] data)
    {
        using (var md5 = MD5.Create())
        {
            return Convert.ToBase64String(md5.ComputeHash(data));
        }
    }

    /// <summary>
    /// 현재 값으로 해시 잠금
    /// </summary>
    public void LockProperties()
    {
        hashKey = GenerateKey();
    }

    /// <summary>
    /// 잠궈둔 해시와 현재 값이 같은지 검사
    /// 잠근 적이 없거나 VerifyAction 으로 값을 바꾸는 중이면 지금 값을 잠근다.
    /// </summary>
    public bool VerifyProperties()
    {
        if (hashKey == null || verifyDepth > 0)
        {
            LockProperties();
            return true;
        }
        return hashKey == GenerateKey();
    }

    /// <summary>
    /// 검사 후 값을 바꾸고 다시 잠금 (같은 오브젝트에 중첩되면 바깥에서 한번만)
    /// 검사에 실패한 값은 다시 잠그지 않아 저장할 때 로그로 남는다. (Player.SendSaveLog)
    /// </summary>
    public void VerifyAction(Action action)
    {
        if (verifyDepth > 0 || VerifyProperties() == false)
        {
            action();
            return;
        }

        verifyDepth++;
        try
        {
            action();
        }
        finally
        {
            verifyDepth--;
        }
        LockProperties();
    }

    /// <summary>
    /// 얕은 복사
    /// </summary>
    public MFData Clone()
    {
        var copy = (MFData)MemberwiseClone();
        copy.verifyDepth = 0;
        return copy;
    }

    /// <summary>
    /// 깊은 복사 (데이터, 리스트, 딕셔너리, 배열을 모두 새로 만든다)
    /// </summary>
    public MFData DeepCopy()
    {
        return (MFData)CopyValue(this, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
    }

    static object CopyValue(object value, Dictionary<object, object> copies)
    {
        if (value == null)
        {
            return null;
        }

        object copy;
        if (copies.TryGetValue(value, out copy))
        {
            return copy;
        }

        var type = value.GetType();
        if (value is MFData)
        {
            var data = ((MFData)value).Clone();
            copies[value] = data;
            for (var t = type; t != typeof(MFData); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(data, CopyValue(field.GetValue(data), copies));
                }
            }
            return data;
        }

        if (value is Array)
        {
            var array = (Array)((Array)value).Clone();
            copies[value] = array;
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(CopyValue(array.GetValue(i), copies), i);
            }
            return array;
        }

        if (type.IsGenericType && value is IDictionary)
        {
            var dictionary = (IDictionary)Activator.CreateInstance(type);
            copies[value] = dictionary;
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                dictionary.Add(CopyValue(entry.Key, copies), CopyValue(entry.Value, copies));
            }
            return dictionary;
        }

        if (type.IsGenericType && value is IList)
        {
            var list = (IList)Activator.CreateInstance(type);
            copies[value] = list;
            foreach (var item in (IList)value)
            {
                list.Add(CopyValue(item, copies));
            }
            return list;
        }

        // 문자열, 값 타입, 엔진 오브젝트, 델리게이트 등은 그대로 공유
        return value;
    }
}
