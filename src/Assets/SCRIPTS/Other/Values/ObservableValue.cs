using System;

[Serializable]
public class ObservableValue<T>
{
    private T value;
    private Action<T> onChange = (v) => { };

    public ObservableValue(T value)
    {
        this.value = value;
    }

    public T Value
    {
        get { return value; }
        set
        {
            if (Equals(this.value, value))
                return;
            this.value = value;
            onChange(value);
        }
    }

    /// <summary>Tells the observers again, for a value changed inside (a list that got an item).</summary>
    public void NotifyObservers()
    {
        onChange(value);
    }

    public void AddObserver(Action<T> action)
    {
        onChange -= action;
        onChange += action;
    }

    public void RemoveObserver(Action<T> action)
    {
        onChange -= action;
    }
}
