/// <summary>
/// Typed wrappers over PMSharedValue for bool, int, long, float, double and string. Each
/// constructor registers the value and stores its initial value; the base constructor has already
/// registered it, and Register skips duplicates. The implicit conversion returns Value, so
/// (long)PMSharedData.pointsNeeded reads the current number. The numeric types format the stored
/// value in ToString(format), where the base returns null.
/// </summary>
public class PMSharedBool : PMSharedValue<bool>
{
    public PMSharedBool(bool initialValue)
    {
        Register();
        // The value is stored in the field rather than through Value, so no listener is called;
        // the same holds for each constructor below.
        sharedValue = initialValue;
    }
    
    public static implicit operator bool(PMSharedBool op)
    {
        return op.Value;
    }
}

public class PMSharedInt : PMSharedValue<int>
{
    public PMSharedInt(int initialValue)
    {
        Register();
        sharedValue = initialValue;
    }
    
    public static implicit operator int(PMSharedInt op)
    {
        return op.Value;
    }
    
    public override string ToString(string format)
    {
        return sharedValue.ToString(format);
    }
}

public class PMSharedLong : PMSharedValue<long>
{
    public PMSharedLong(long initialValue)
    {
        Register();
        sharedValue = initialValue;
    }
    
    public static implicit operator long(PMSharedLong op)
    {
        return op.Value;
    }
    
    public override string ToString(string format)
    {
        return sharedValue.ToString(format);
    }
}

public class PMSharedFloat : PMSharedValue<float>
{
    public PMSharedFloat(float initialValue)
    {
        Register();
        sharedValue = initialValue;
    }
    
    public static implicit operator float(PMSharedFloat op)
    {
        return op.Value;
    }
    
    public override string ToString(string format)
    {
        return sharedValue.ToString(format);
    }
}

public class PMSharedDouble : PMSharedValue<double>
{
    public PMSharedDouble(double initialValue)
    {
        Register();
        sharedValue = initialValue;
    }
    
    public static implicit operator double(PMSharedDouble op)
    {
        return op.Value;
    }
    
    public override string ToString(string format)
    {
        return sharedValue.ToString(format);
    }
}

public class PMSharedString : PMSharedValue<string>
{
    public PMSharedString(string initialValue)
    {
        Register();
        sharedValue = initialValue;
    }
    
    public static implicit operator string(PMSharedString op)
    {
        return op.Value;
    }
}
