/*
 * Wraps one value with the ValidationContext it reports to and a name for that value, then offers
 * checks that each test the value and, on failure, report through Error, which puts the name in
 * front of the message. Every check returns this, so calls chain, and a failed check does not stop
 * the checks after it, so one chain can report several errors. The string checks do nothing when T
 * is not string or when the value is null or empty, which leaves Required as the only check that
 * flags an empty value. A custom message, formatted with its args, takes the place of a check's
 * default message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Xbox.CommonSchema.Library.Validation {
    public class Validator<T> where T : IComparable {
        /// <summary>
        /// With an empty item name, Error's text starts with a space before the message.
        /// </summary>
        public Validator(T item, ValidationContext schemaContext)
            : this(item, schemaContext, string.Empty) {
        }

        public Validator(T item, ValidationContext schemaContext, string itemName) {
            Item = item;
            ValidationContext = schemaContext;
            ItemName = itemName;
        }

        public string ItemName { get; private set; }

        public T Item { get; private set; }

        public ValidationContext ValidationContext { get; private set; }

        public Validator<T> Required() {
            return Required(null);
        }

        public Validator<T> Required(string customMessage, params object[] args) {
            // For a value-type T the null test is never true, so only a null or empty string can
            // fail here; for example, Item "" with T string reports "can not be null or empty".
            if (Item == null || (typeof(T) == typeof(string) && string.IsNullOrEmpty(Item as string))) {
                if (customMessage == null) {
                    Error("can not be null or empty");
                }
                else {
                    Error(customMessage, args);
                }
            }

            return this;
        }
        public Validator<T> StartsWithUpperCase() {
            return StartsWithUpperCase(null);
        }

        public Validator<T> StartsWithUpperCase(string customMessage, params object[] args) {
            if (typeof(T) != typeof(string)) {
                return this;
            }

            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                // Only the first character is tested, and a digit or symbol is not uppercase, so
                // "Abc" passes while "abc" and "1Abc" both fail.
                if (!char.IsUpper(str, 0)) {
                    if (customMessage == null) {
                        Error("must start with uppercase: {0}", str);
                    }
                    else {
                        Error(customMessage, args);
                    }
                }
            }

            return this;
        }

        public Validator<T> AllUpperCase() {
            return AllUpperCase(null);
        }

        public Validator<T> AllUpperCase(string customMessage, params object[] args) {
            if (typeof(T) != typeof(string)) {
                return this;
            }

            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                // Every character must be an uppercase letter, so a digit or underscore fails the
                // check: "ABC" passes and "ABC_1" fails.
                if (!str.All(char.IsUpper)) {
                    if (customMessage == null) {
                        Error("must start be all uppercase");
                    }
                    else {
                        Error(customMessage, args);
                    }
                }
            }

            return this;
        }

        public Validator<T> StartWith(string startWithValue) {
            return StartWith(startWithValue, null);
        }

        public Validator<T> StartWith(string startWithValue, string customMessage, params object[] args) {
            if (typeof(T) != typeof(string)) {
                return this;
            }

            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                // This string.StartsWith overload compares using the current culture's rules.
                if (!str.StartsWith(startWithValue)) {
                    if (customMessage == null) {
                        Error("must start with {0}", startWithValue);
                    } else {
                        Error(customMessage, args);
                    }
                }
            }

            return this;
        }

        public Validator<T> MaxChars(int numChars) {
            return MaxChars(numChars, null);
        }

        public Validator<T> MaxChars(int numChars, string customMessage, params object[] args) {
            if (typeof(T) != typeof(string)) {
                return this;
            }

            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                // A length equal to numChars passes; with numChars 5, "Hello" passes and "Hello!"
                // reports "must be less than 5 chars".
                if (str.Length > numChars) {
                    if (customMessage == null) {
                        Error("must be less than {0} chars", numChars);
                    } else {
                        Error(customMessage, args);
                    }
                }
            }

            return this;
        }

        public Validator<T> ShouldNotBe(T targetObject) {
            return ShouldNotBe(targetObject, null);
        }

        public Validator<T> ShouldNotBe(T targetObject, string customMessage, params object[] args)
        {
            // Equality is Item's own Equals, which for strings compares the characters exactly,
            // case included.
            if (Item.Equals(targetObject))
            {
                if (customMessage == null)
                {
                    Error("should not be {0}", targetObject);
                }
                else
                {
                    Error(customMessage, args);
                }
            }

            return this;
        }

        public Validator<T> ShouldBe(T targetObject) {
            return ShouldBe(targetObject, null);
        }

        public Validator<T> ShouldBe(T targetObject, string customMessage, params object[] args)
        {
            if (!Item.Equals(targetObject))
            {
                if (customMessage == null)
                {
                    Error("should be {0}", targetObject);
                }
                else
                {
                    Error(customMessage, args);
                }
            }

            return this;
        }

        /// <summary>
        /// Matches only ASCII letters and digits, so accented letters fail; the empty match never
        /// matters because empty strings are skipped.
        /// </summary>
        private static readonly Regex AlphaNumericRegex = new Regex("^[a-zA-Z0-9]*$");
        public Validator<T> IsAlphaNumeric() {
            // There is no type test here: for a non-string T the cast yields null, and the check
            // reports nothing.
            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                if (!AlphaNumericRegex.IsMatch(str)) {
                    Error("must contain only alphanumeric characters: {0}", str);
                }
            }

            return this;
        }

        private static readonly Regex AlphaNumericUnderscoreRegex = new Regex("^[a-zA-Z0-9_]*$");
        public Validator<T> IsAlphaNumericUnderscore() {
            var str = Item as string;

            if (!string.IsNullOrEmpty(str)) {
                if (!AlphaNumericUnderscoreRegex.IsMatch(str)) {
                    Error("must contain only alphanumeric characters or _: {0}", str);
                }
            }

            return this;
        }

        public void Error(string message, params object[] args) {
            // The message is formatted first, so a custom message with literal braces must double
            // them or string.Format throws; with ItemName "Title", MaxChars(5) on a longer value
            // yields "Title must be less than 5 chars".
            ValidationContext.ValidationError("{0} {1}", ItemName, string.Format(message, args));
        }
    }
}
