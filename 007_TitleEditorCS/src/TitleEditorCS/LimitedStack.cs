using System.Collections;

namespace TitleEditorCS
{
    /// <summary>
    /// Стек с ограничением на количество элементов.
    /// Из просто стека имеется доступ только к последней положенной в стек ячейке (вершине стека),
    /// при переполнении стека та ячейка, к которой нет доступа, затирается (дно стека)
    /// </summary>
    public class LimitedStack
    {
        public readonly int Limit;
        readonly ArrayList _stack;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="limit">Ограничение количества ячеек стека - положительное целое число</param>
        public LimitedStack(int limit)
        {
            Limit = limit;
            _stack = new ArrayList(limit);
        }

        #region Stack methods
        /// <summary>
        /// Перечислитель ячеек стека
        /// </summary>
        /// <returns>IEnumerator</returns>
        public IEnumerator GetEnumerator()
        {
            return _stack.GetEnumerator();
        }
        /// <summary>
        /// Очистить стек
        /// </summary>
        public void Clear()
        {
            _stack.Clear();
        }
        /// <summary>
        /// Положить в стек объект
        /// </summary>
        /// <param name="item">объект</param>
        public void Push(object item)
        {
            while (Count > 0 && Count >= Limit)
                _stack.RemoveAt(Count - 1);
            
            _stack.Insert(0, item);
        }
        /// <summary>
        /// Прочитать вершину стека, не уничтожая её
        /// </summary>
        /// <returns>объект</returns>
        public object Peek()
        {
            return _stack[0];
        }
        /// <summary>
        /// Извлечь вершину стека, удалив её из него
        /// </summary>
        /// <returns>объект</returns>
        public object Pop()
        {
            object obj = Peek();
            _stack.RemoveAt(0);
            return obj;
        }
        /// <summary>
        /// Количество ячеек в стеке
        /// </summary>
        public int Count
        {
            get { return _stack.Count; }
        }
        #endregion
    }
}
