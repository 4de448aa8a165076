namespace WelvoVia.Centaur.PositionDatabase
{
    /// <summary>
    /// Class for filtering values in the generic position module
    /// </summary>
    public class DBFilter
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the name of the property name to filter for a certain position.
        /// </summary>
        /// <value>
        /// The name of the filter property.
        /// </value>
        public string FilterProperty { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of the filter property.
        /// </summary>
        /// <value>
        /// The filter minimum value.
        /// </value>
        public string FilterMinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the filter property.
        /// </summary>
        /// <value>
        /// The filter maximum value.
        /// </value>
        public string FilterMaxValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of positions asked for.
        /// </summary>
        /// <value>
        /// The number of positions.
        /// </value>
        public uint MaxCount { get; set; }
    }
}
