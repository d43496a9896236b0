using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Flee.PublicTypes;
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.Calculations
{
    /// <summary>
    /// Evaluates a calculated trend's expression (Flee syntax, with the Math functions imported)
    /// over its parameter variables. Boolean parameters enter as bool, every other input as a
    /// double; a bool result is logged as 1 or 0.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ExpressionEvaluator
    {
        [JsonProperty(PropertyName = "Expression")]
        private string _expression;

        [JsonProperty(PropertyName = "ParameterVariables")]
        private List<ParameterVariable> _parameterVariables = new List<ParameterVariable>();

        [NonSerialized]
        private ExpressionContext _context;

        [NonSerialized]
        private IDynamicExpression _compiledExpression;

        /// <summary>
        /// The variable types the expression was compiled with; a change of type compiles it anew.
        /// </summary>
        [NonSerialized]
        private Type[] _compiledTypes;

        [JsonConstructor]
        public ExpressionEvaluator()
        {
        }

        public ExpressionEvaluator(string expression, IEnumerable<ParameterVariable> parameterVariables)
        {
            _expression = expression;
            _parameterVariables.AddRange(parameterVariables);
        }

        public string Expression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                _compiledExpression = null;
            }
        }

        public List<ParameterVariable> ParameterVariables => _parameterVariables;

        /// <summary>
        /// The type of the expression's value with the variables as they are now; double when the
        /// expression cannot be compiled.
        /// </summary>
        public Type ResultType
        {
            get
            {
                try
                {
                    return EvaluateCurrent()?.GetType() ?? typeof(double);
                }
                catch (Exception)
                {
                    return typeof(double);
                }
            }
        }

        /// <summary>
        /// Evaluates the expression after <paramref name="changedVariable"/> received a new value.
        /// An input without a value, or an expression that does not compile or evaluate, gives NaN.
        /// </summary>
        public double Evaluate(ParameterVariable changedVariable)
        {
            try
            {
                var result = EvaluateCurrent();
                if (result is bool)
                {
                    return (bool)result ? 1.0 : 0.0;
                }
                return Convert.ToDouble(result, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        private object EvaluateCurrent()
        {
            var types = _parameterVariables.Select(VariableType).ToArray();
            if (_compiledExpression == null || !types.SequenceEqual(_compiledTypes))
            {
                _context = new ExpressionContext();
                _context.Imports.AddType(typeof(Math));
                for (int i = 0; i < _parameterVariables.Count; i++)
                {
                    _context.Variables.DefineVariable(_parameterVariables[i].Name, types[i]);
                }
                _compiledExpression = _context.CompileDynamic(_expression);
                _compiledTypes = types;
            }

            for (int i = 0; i < _parameterVariables.Count; i++)
            {
                var value = _parameterVariables[i].Value;
                if (types[i] == typeof(bool))
                {
                    if (!(value is bool))
                    {
                        // A boolean input that has no value yet: nothing can be calculated.
                        return double.NaN;
                    }
                    _context.Variables[_parameterVariables[i].Name] = value;
                }
                else
                {
                    _context.Variables[_parameterVariables[i].Name] = value is bool
                        ? ((bool)value ? 1.0 : 0.0)
                        : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }

            return _compiledExpression.Evaluate();
        }

        private static Type VariableType(ParameterVariable variable)
        {
            return variable.Parameter?.Descriptor?.DataTypeDescriptor is BooleanDescriptor || variable.Value is bool
                ? typeof(bool)
                : typeof(double);
        }
    }
}
