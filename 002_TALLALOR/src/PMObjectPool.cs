using System.Collections.Generic;

/// <summary>
/// Copies of source objects kept for reuse: Get hands out a free copy of the source, reset to it,
/// or a new one; Release gives a copy back; Terminate destroys them all. A null source or copy
/// (an empty cell) is passed over.
/// </summary>
public abstract class PMObjectPool<T> where T : class
{
	Dictionary<T, List<T>> free = new Dictionary<T, List<T>>();
	Dictionary<T, T> sources = new Dictionary<T, T>();

	protected abstract T Create(T source);
	protected abstract bool Reset(T source, T copy);
	protected abstract void DestroyInstance(T instance);
	protected abstract bool IsNull(T instance);

	public T Get(T source)
	{
		if (source == null || IsNull(source))
			return null;

		List<T> list;
		if (free.TryGetValue(source, out list))
		{
			while (list.Count > 0)
			{
				T copy = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);

				if (IsNull(copy))
				{
					sources.Remove(copy);
					continue;
				}

				if (Reset(source, copy))
					return copy;

				sources.Remove(copy);
				DestroyInstance(copy);
			}
		}

		T created = Create(source);
		if (created != null)
			sources[created] = source;
		return created;
	}

	public void Release(T copy)
	{
		T source;
		if (copy == null || !sources.TryGetValue(copy, out source))
			return;

		List<T> list;
		if (!free.TryGetValue(source, out list))
			free[source] = list = new List<T>();

		if (!list.Contains(copy))
			list.Add(copy);
	}

	public void Terminate()
	{
		foreach (var copy in sources.Keys)
			if (!IsNull(copy))
				DestroyInstance(copy);

		free.Clear();
		sources.Clear();
	}
}
