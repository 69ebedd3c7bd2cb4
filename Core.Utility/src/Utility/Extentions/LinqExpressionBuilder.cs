/*
 * Combines two predicate lambdas into one expression so that both can be applied as a single
 * filter. Compose pairs each parameter of the second lambda with the parameter at the same
 * position in the first. ParameterRebinder then rewrites the second body to use the first lambda's
 * parameters. Finally the two bodies are merged into a new lambda over the first lambda's
 * parameters, and And and Or only choose the merge step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Utility.Extentions
{
	//Expression Combiner
	public class ParameterRebinder : ExpressionVisitor
	{
		private readonly Dictionary<ParameterExpression, ParameterExpression> map;

		public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
		{
			// A null map becomes an empty one, so Visit returns the tree with every parameter left
			// as it was.
			this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
		}

		public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
		{
			return new ParameterRebinder(map).Visit(exp);
		}

		protected override Expression VisitParameter(ParameterExpression p)
		{
			ParameterExpression replacement;

			// Parameters missing from the map are kept, so only those belonging to the second
			// lambda get swapped.
			if (map.TryGetValue(p, out replacement))
			{
				p = replacement;
			}

			return base.VisitParameter(p);
		}
	}

	public static class LinqExpressionBuilder
	{
		/// <summary>
		/// Pairs parameters by index, so the second lambda needs at least as many parameters as the
		/// first, or the index lookup throws; for Func&lt;T, bool&gt; both have exactly one.
		/// </summary>
		public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
		{
			// build parameter map (from parameters of second to parameters of first)
			var map = first.Parameters.Select((f, i) =>
				new { f, s = second.Parameters[i] }).ToDictionary(p => p.s, p => p.f);

			// replace parameters in the second lambda expression with parameters from the first
			var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);

			// apply composition of lambda expression bodies to parameters from the first expression
			return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
		}

		public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
		{
			// Expression.And builds a non-short-circuiting node, so both predicates are evaluated
			// for every item.
			return first.Compose(second, Expression.And);
		}

		public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
		{
			return first.Compose(second, Expression.Or);
		}
	}
}
