// Stand-in for DevExpress.Data and its filter criteria (DevExpress.Data.Filtering): written from this project's callers; free of WPF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Object }

    public class SubstituteFilterEventArgs : EventArgs
    {
        public CriteriaOperator Filter { get; set; }
    }
}

namespace DevExpress.Data.Filtering
{
    public enum GroupOperatorType { And, Or }

    /// <summary>
    /// Contains is the only member here, while DevExpress's FunctionOperatorType also names
    /// StartsWith, EndsWith, Iif, IsNull, Upper and many more functions.
    /// </summary>
    public enum FunctionOperatorType { Contains }

    /// <summary>
    /// Exists is the only member here, while DevExpress's Aggregate also has Count, Min, Max, Avg,
    /// Sum and Single.
    /// </summary>
    public enum Aggregate { Exists }

    /// <summary>
    /// A criterion. ToString writes the criteria text that Parse reads back: [Prop], 'text', a = b,
    /// Contains(a, b), (a And b), (a Or b), [Collection][condition].
    /// </summary>
    public abstract class CriteriaOperator
    {
        /// <summary>
        /// A null side is left out.
        /// </summary>
        public static CriteriaOperator And(CriteriaOperator left, CriteriaOperator right)
        {
            if (ReferenceEquals(left, null)) return right;
            return ReferenceEquals(right, null) ? left : new GroupOperator(GroupOperatorType.And, left, right);
        }

        internal static CriteriaOperator Parse(string text) => string.IsNullOrWhiteSpace(text) ? null : new CriteriaParser(text).ParseAll();

        internal abstract object Evaluate(ExpressionEvaluator evaluator, object row);
    }

    public class OperandProperty : CriteriaOperator
    {
        private readonly string propertyName;

        public OperandProperty(string propertyName)
        {
            this.propertyName = propertyName;
        }

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) => evaluator.GetValue(row, propertyName);

        public override string ToString() => "[" + propertyName + "]";
    }

    public class OperandValue : CriteriaOperator
    {
        private readonly object value;

        public OperandValue(object value)
        {
            this.value = value;
        }

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) => value;

        /// <summary>
        /// Every value is written in quotes here, numbers and dates too, so Parse reads it back as
        /// text. DevExpress quotes only strings and writes other values in their own literal forms.
        /// </summary>
        public override string ToString() => "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
    }

    /// <summary>
    /// a = b, as the criteria text writes it; only the parser builds one.
    /// </summary>
    internal class BinaryOperator : CriteriaOperator
    {
        private readonly CriteriaOperator left;
        private readonly CriteriaOperator right;

        /// <summary>
        /// Equality is the only comparison here, and the class is internal. DevExpress's
        /// BinaryOperator is public and takes a BinaryOperatorType for not-equal, less, greater and
        /// the other comparisons.
        /// </summary>
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right)
        {
            this.left = left;
            this.right = right;
        }

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) =>
            evaluator.AreEqual(left.Evaluate(evaluator, row), right.Evaluate(evaluator, row));

        public override string ToString() => left + " = " + right;
    }

    public class FunctionOperator : CriteriaOperator
    {
        private readonly FunctionOperatorType operatorType;
        private readonly CriteriaOperator[] operands;

        public FunctionOperator(FunctionOperatorType operatorType, params CriteriaOperator[] operands)
        {
            this.operatorType = operatorType;
            this.operands = operands;
        }

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) =>
            evaluator.Contains(operands[0].Evaluate(evaluator, row), operands[1].Evaluate(evaluator, row));

        public override string ToString() => operatorType + "(" + string.Join<CriteriaOperator>(", ", operands) + ")";
    }

    /// <summary>
    /// Null operands are left out; a group with none left fits everything.
    /// </summary>
    public class GroupOperator : CriteriaOperator
    {
        private readonly GroupOperatorType operatorType;

        public GroupOperator(GroupOperatorType operatorType, params CriteriaOperator[] operands)
        {
            this.operatorType = operatorType;
            Operands = new List<CriteriaOperator>(operands);
        }

        public List<CriteriaOperator> Operands { get; }

        private IEnumerable<CriteriaOperator> Present => Operands.Where(o => !ReferenceEquals(o, null));

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) => operatorType == GroupOperatorType.And
            ? Present.All(o => o.Evaluate(evaluator, row) is true)
            : !Present.Any() || Present.Any(o => o.Evaluate(evaluator, row) is true);

        public override string ToString() => "(" + string.Join(" " + operatorType + " ", Present) + ")";
    }

    /// <summary>
    /// Exists: some item of the collection property fits the condition.
    /// </summary>
    public class AggregateOperand : CriteriaOperator
    {
        private readonly string collectionProperty;
        private readonly CriteriaOperator condition;

        /// <summary>
        /// The type argument is dropped, so every aggregate here acts as Exists. DevExpress also
        /// computes Count, Sum and the other aggregates over the collection.
        /// </summary>
        public AggregateOperand(string collectionProperty, Aggregate type, CriteriaOperator condition)
        {
            this.collectionProperty = collectionProperty;
            this.condition = condition;
        }

        internal override object Evaluate(ExpressionEvaluator evaluator, object row) =>
            evaluator.GetValue(row, collectionProperty) is IEnumerable items && items.Cast<object>().Any(i => condition.Evaluate(evaluator, i) is true);

        public override string ToString() => "[" + collectionProperty + "][" + condition + "]";
    }

    /// <summary>
    /// Reads the criteria text: Or binds loosest, then And, then =.
    /// </summary>
    internal class CriteriaParser
    {
        private readonly string text;
        private int pos;

        public CriteriaParser(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Only the forms listed on CriteriaOperator are read. DevExpress's parser also reads
        /// numbers, Not, In, Between, other comparison operators and query parameters, and such
        /// text fails with an exception here.
        /// </summary>
        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            SkipSpaces();
            if (pos < text.Length) throw Error("end");
            return result;
        }

        private CriteriaOperator ParseOr()
        {
            var result = ParseAnd();
            while (Keyword("Or")) result = new GroupOperator(GroupOperatorType.Or, result, ParseAnd());
            return result;
        }

        private CriteriaOperator ParseAnd()
        {
            var result = ParseComparison();
            while (Keyword("And")) result = new GroupOperator(GroupOperatorType.And, result, ParseComparison());
            return result;
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseOperand();
            return Accept('=') ? new BinaryOperator(left, ParseOperand()) : left;
        }

        private CriteriaOperator ParseOperand()
        {
            if (Accept('('))
            {
                var inner = ParseOr();
                Expect(')');
                return inner;
            }
            if (Accept('['))
            {
                var name = ReadUntil(']');
                if (!Accept('[')) return new OperandProperty(name);
                var condition = ParseOr();
                Expect(']');
                return new AggregateOperand(name, Aggregate.Exists, condition);
            }
            if (Accept('\''))
            {
                var value = ReadUntil('\'');
                // A doubled quote stands for one quote inside the text.
                while (pos < text.Length && text[pos] == '\'')
                {
                    pos++;
                    value += "'" + ReadUntil('\'');
                }
                return new OperandValue(value);
            }
            var start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            var function = (FunctionOperatorType)Enum.Parse(typeof(FunctionOperatorType), text.Substring(start, pos - start), true);
            var operands = new List<CriteriaOperator>();
            Expect('(');
            do operands.Add(ParseOr()); while (Accept(','));
            Expect(')');
            return new FunctionOperator(function, operands.ToArray());
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private bool Accept(char c)
        {
            SkipSpaces();
            if (pos >= text.Length || text[pos] != c) return false;
            pos++;
            return true;
        }

        private void Expect(char c)
        {
            if (!Accept(c)) throw Error("'" + c + "'");
        }

        private bool Keyword(string word)
        {
            SkipSpaces();
            var end = pos + word.Length;
            if (end > text.Length || string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0
                || (end < text.Length && char.IsLetterOrDigit(text[end]))) return false;
            pos = end;
            return true;
        }

        private string ReadUntil(char c)
        {
            var end = text.IndexOf(c, pos);
            if (end < 0) throw Error("'" + c + "'");
            var result = text.Substring(pos, end - pos);
            pos = end + 1;
            return result;
        }

        private FormatException Error(string expected) => new FormatException("Criteria \"" + text + "\": " + expected + " expected at " + pos);
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>
    /// Evaluates criteria against objects by their properties; strings compare as the case
    /// sensitivity given says.
    /// </summary>
    public class ExpressionEvaluator
    {
        private readonly PropertyDescriptorCollection properties;
        private readonly CriteriaOperator criteria;
        private readonly StringComparison comparison;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, string criteria, bool caseSensitive)
            : this(properties, CriteriaOperator.Parse(criteria), caseSensitive)
        {
        }

        internal ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria, bool caseSensitive)
        {
            this.properties = properties;
            this.criteria = criteria;
            comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        /// <summary>
        /// No criteria fits everything.
        /// </summary>
        public bool Fit(object theObject) => ReferenceEquals(criteria, null) || criteria.Evaluate(this, theObject) is true;

        /// <summary>
        /// Reads the property through the descriptors given, or through the object's own where those
        /// do not describe it (the items of an aggregate, a node of another type).
        /// </summary>
        internal object GetValue(object row, string name)
        {
            var property = properties?.Find(name, false);
            return property != null && property.ComponentType.IsInstanceOfType(row) ? property.GetValue(row) : Read(row, name);
        }

        internal static object Read(object row, string name) => row == null ? null : TypeDescriptor.GetProperties(row).Find(name, false)?.GetValue(row);

        internal bool AreEqual(object left, object right) => left is string || right is string
            ? string.Equals(Text(left), Text(right), comparison)
            : Equals(left, right);

        internal bool Contains(object value, object part) => value != null && Text(value).IndexOf(Text(part), comparison) >= 0;

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
