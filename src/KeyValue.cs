namespace NQueryManager
{
    /// <summary>
    /// One column of a row read: its name and its value.
    /// </summary>
    public class KeyValue<K, V>
    {
        private K _key;
        private V _value;

        public K Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public V Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }

}
