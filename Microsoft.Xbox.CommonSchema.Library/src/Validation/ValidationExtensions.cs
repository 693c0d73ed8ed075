namespace Microsoft.Xbox.CommonSchema.Library.Validation
{
    using System;

    /// <summary>
    /// Validation extension methods
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// Create a validator
        /// </summary>
        /// <typeparam name="T">type of item to validate.</typeparam>
        /// <param name="item">item to validate.</param>
        /// <param name="schemaContext">schema context.</param>
        /// <returns>Validator of given item.</returns>
        public static Validator<T> ValidatorFor<T>(this T item, ValidationContext schemaContext) where T : IComparable
        {
            // Without an item name, messages come from the explicit text passed to checks such as
            // StartWith.
            return new Validator<T>(item, schemaContext);
        }

        /// <summary>
        /// Create a validator
        /// </summary>
        /// <typeparam name="T">type of item to validate.</typeparam>
        /// <param name="item">item to validate.</param>
        /// <param name="schemaContext">schema context.</param>
        /// <param name="itemName">item name.</param>
        /// <returns>Validator of given item.</returns>
        public static Validator<T> ValidatorFor<T>(this T item, ValidationContext schemaContext, string itemName) where T : IComparable
        {
            // The item name labels messages, e.g. "Field.Name", so checks on several values in one
            // context stay distinguishable.
            return new Validator<T>(item, schemaContext, itemName);
        }
    }
}
