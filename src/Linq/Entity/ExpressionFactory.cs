/*
 * Builds LINQ expression trees over TSource at run time: boolean filters from a property path, an
 * operator text and a value, an IN-style filter from a list, and a projection into another type.
 * DynamicExpression turns the operator text into a Comparer through comparerDict, splits the
 * dotted path and hands it to RecursiveExpression. RecursiveExpression walks class and collection
 * properties and ends in a comparison whose right side comes from ParseValue. To needs the
 * queryable given to the constructor, and projects it with a selector from GetSelectExpression.
 * That selector is cached per source and result type pair, and BuildExpression assembles it from
 * BuildBinding's name matches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Branebex.Common.Linq.Entity
{
    public class ExpressionFactory<TSource>
    {
        /// <summary>
        /// Source for To; it stays null with the parameterless constructor, so only a factory made
        /// with the other constructor can call To.
        /// </summary>
        private IQueryable<TSource> _queryable;

        public ExpressionFactory()
        {
        }

        public ExpressionFactory(IQueryable<TSource> queryable)
        {
            this._queryable = queryable;
        }

        /// <summary>
        /// Maps the operator text accepted by DynamicExpression to a Comparer; keys must match
        /// exactly, and both "&lt;&gt;" and "!=" produce the same NotEqual test. The last three
        /// keys select starts-with, contains and ends-with tests on string properties. The field is
        /// public and per instance, so a caller can add or replace entries for one factory.
        /// </summary>
        public Dictionary<string, Comparer> comparerDict = new Dictionary<string, Comparer>()
        {
            {"=",Comparer.Equal },
            {">",Comparer.GreaterThan },
            {"<",Comparer.LessThan },
            {">=",Comparer.GreaterThanOrEqual },
            {"<=",Comparer.LessThanOrEqual},
            {"<>",Comparer.NotEqual },
            {"!=",Comparer.NotEqualEx1 },
            {"左",Comparer.Left},
            {"中",Comparer.Contains},
            {"右",Comparer.Right}
        };

        /// <summary>
        /// 动态创建包含In Sql语句的Lambda表达式。
        /// </summary>
        /// <typeparam name="TListType">In Sql语句中参数的类型。</typeparam>
        /// <param name="propertyName">需要进行比对的属性名。</param>
        /// <param name="valueList">数值列表。</param>
        public Expression<Func<TSource, bool>> DynamicInExpression<TListType>(string propertyName, IList<TListType> valueList)
        {
            // Builds x => valueList.Contains(x.propertyName), e.g. "Id" with a list of 1, 2 and 3
            // gives x => list.Contains(x.Id), a shape commonly translated to SQL IN; the property
            // type must match TListType for the call to build.
            var parameter = Expression.Parameter(typeof(TSource), "x");
            MemberExpression memberExpression = Expression.Property(parameter, propertyName);
            // Contains is looked up on the runtime list type, so the value list must not be null; an
            // array has none of its own and uses its ICollection<T>.Contains.
            var method = valueList.GetType().GetMethod("Contains") ?? typeof(ICollection<TListType>).GetMethod("Contains");
            Expression where = Expression.Call(Expression.Constant(valueList), method, memberExpression);

            var result = Expression.Lambda<Func<TSource, bool>>(where, new ParameterExpression[] { parameter });
            return result;
        }

        /// <summary>
        /// 格式化某些类型的数值。
        /// </summary>
        private Expression ParseValue(object value, Type propertyType)
        {
            // Wraps the value in a constant converted to the property type, so both sides of a
            // comparison share one type, e.g. an int 5 against an int? property becomes a constant
            // of type int?. A string value for a non-string property first goes through
            // ParseToType with the property type; types are recognised by name prefix.
            if (value != null && value.GetType().Name.StartsWith("String") && !propertyType.Name.StartsWith("String"))
            {
                //如果value是字符串，属性是其他类型，需要进行数据转换
                return Expression.Convert(Expression.Constant(value.ToString().ParseToType(propertyType)), propertyType);
            }
            else
            {
                // Expression.Convert throws when no conversion exists from the value's type to the
                // property type, e.g. an int value for a string property; the fallback converts a
                // null constant instead, so the test is made against null.
                try
                {
                    return Expression.Convert(Expression.Constant(value), propertyType);
                }
                catch (Exception) //如果类型不匹配抛异常
                {
                    return Expression.Convert(Expression.Constant(null), propertyType);
                }
            }
        }
        /// <summary>
        /// Builds the predicate for the rest of a property path below parent, taking one name from
        /// propertyList per step. A collection other than string becomes Enumerable.Any over its
        /// elements with the remaining path applied to each element; another class type steps into
        /// its next named property; a value type or string ends the path with the comparison. E.g.
        /// x.Orders with ["Total"] and "&gt;" gives x.Orders.Any(o =&gt; o.Total &gt; value).
        /// </summary>
        public Expression RecursiveExpression(Expression parent, List<string> propertyList, Comparer comparerEnum, object value)
        {
            Type type;
            // Parent is either the lambda parameter or a property access; a field access would not
            // pass the PropertyInfo cast.
            if (parent is MemberExpression)
            {
                type = ((PropertyInfo)((MemberExpression)parent).Member).PropertyType;
            }
            else
            {
                type = ((ParameterExpression)parent).Type;
            }

            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && !type.Name.StartsWith("String")) //判断是不是集合类
            {
                // Picks the Any overload taking a source and a predicate, and closes it over the
                // element type taken from the collection's first generic argument, e.g.
                // List<Order> gives Any<Order>.
                var anyCallInfo = typeof(Enumerable).GetMethods().Where(x => x.Name == "Any");
                var anyCall = anyCallInfo.FirstOrDefault(x => x.GetParameters().Length == 2);
                var subType = type.GetGenericArguments().FirstOrDefault();
                anyCall = anyCall.MakeGenericMethod(subType);
                var subParameter = Expression.Parameter(subType);
                if (propertyList.Count > 0)
                {
                    // The element's first named property starts a new recursion with the rest of
                    // the path, and its result becomes the body of the Any lambda.
                    var subExpression = RecursiveExpression(Expression.Property(subParameter, subType.GetProperty(propertyList[0])),
                        propertyList.Skip(1).ToList(), comparerEnum, value);//递归调用
                    return Expression.Call(anyCall, parent, Expression.Lambda(subExpression, subParameter));
                }
                else
                {
                    // With no names left, the elements themselves are compared for equality with
                    // the parsed value, whatever operator was asked for, e.g. a List<string> Tags
                    // with value "a" gives Tags.Any(t => t == "a").
                    return Expression.Call(anyCall, parent, Expression.Lambda(Expression.Equal(subParameter, ParseValue(value, subType)), subParameter));
                }
            }
            else if (!type.IsValueType && !type.Name.StartsWith("String")) //如果是引用类型，取下一级属性继续递归
            {
                // A class-typed property must be followed by another name in the path; that name
                // is read from it and the remaining names are passed on.
                return RecursiveExpression(Expression.Property(parent, propertyList[0]), propertyList.Skip(1).ToList(), comparerEnum, value);
            }
            else //如果是基础类型
            {
                //表达式需要的类型
                MemberExpression member = (MemberExpression)parent;
                // Here parent is a property access, and its declared type decides how the
                // comparison is built.
                PropertyInfo propertyInfo = (PropertyInfo)member.Member;
                var propertyValue = ParseValue(value, propertyInfo.PropertyType);
                Expression binaryExpr;
                switch (comparerEnum)
                {
                    case Comparer.Equal:
                        //如果属性是缩写格式时间，判断范围。格式化的比较，不是等号
                        if (propertyInfo.PropertyType.FullName.Contains("System.DateTime"))
                        {
                            // FullName contains System.DateTime for both DateTime and DateTime?,
                            // so nullable date properties take this path too; a null value stays a
                            // plain equality test against null.
                            if (value == null)
                            {
                                binaryExpr = Expression.Equal(member, propertyValue);
                            }
                            else
                            {
                                DateTime sourceDateTime = DateTime.Parse(value.ToString());
                                // The value is turned to text and parsed again; if it has no time
                                // of day it is taken as a whole day, and the test becomes member
                                // >= that midnight and member < the next midnight, joined by a
                                // logical And of both booleans. A value with any time part is
                                // matched exactly.
                                if (sourceDateTime.Hour == 0 && sourceDateTime.Minute == 0 && sourceDateTime.Second == 0 && sourceDateTime.Millisecond == 0)
                                {
                                    binaryExpr = Expression.And(
                                        Expression.GreaterThanOrEqual(member, propertyValue),
                                        Expression.LessThan(member, ParseValue(sourceDateTime.AddDays(1), propertyInfo.PropertyType))
                                        );
                                }
                                else
                                {
                                    binaryExpr = Expression.Equal(member, propertyValue);
                                }
                            }
                        }
                        else
                        {
                            binaryExpr = Expression.Equal(member, propertyValue);
                        }
                        break;
                    case Comparer.GreaterThan:
                        // Expression.GreaterThan has no string operator to use, so string
                        // properties compare through member.CompareTo(value) > 0; the raw value is
                        // passed, not ParseValue's result, so it has to be a string.
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            Expression compareMethod = Expression.Call(member, typeof(string).GetMethod("CompareTo", new Type[] { typeof(string) }),
                                Expression.Constant(value));
                            binaryExpr = Expression.GreaterThan(compareMethod, Expression.Constant(0));
                        }
                        else
                        {
                            binaryExpr = Expression.GreaterThan(member, propertyValue);
                        }
                        break;
                    case Comparer.LessThan:
                        // Same CompareTo pattern as GreaterThan, tested with < 0.
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            Expression compareMethod = Expression.Call(member, typeof(string).GetMethod("CompareTo", new Type[] { typeof(string) }),
                                Expression.Constant(value));
                            binaryExpr = Expression.LessThan(compareMethod, Expression.Constant(0));
                        }
                        else
                        {
                            binaryExpr = Expression.LessThan(member, propertyValue);
                        }
                        break;
                    case Comparer.GreaterThanOrEqual:
                        // Same CompareTo pattern, tested with >= 0.
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            Expression compareMethod = Expression.Call(member, typeof(string).GetMethod("CompareTo", new Type[] { typeof(string) }),
                                Expression.Constant(value));
                            binaryExpr = Expression.GreaterThanOrEqual(compareMethod, Expression.Constant(0));
                        }
                        else
                        {
                            binaryExpr = Expression.GreaterThanOrEqual(member, propertyValue);
                        }
                        break;
                    case Comparer.LessThanOrEqual:
                        // Same CompareTo pattern, tested with <= 0.
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            Expression compareMethod = Expression.Call(member, typeof(string).GetMethod("CompareTo", new Type[] { typeof(string) }),
                                Expression.Constant(value));
                            binaryExpr = Expression.LessThanOrEqual(compareMethod, Expression.Constant(0));
                        }
                        else
                        {
                            binaryExpr = Expression.LessThanOrEqual(member, propertyValue);
                        }
                        break;
                    case Comparer.NotEqual:
                        binaryExpr = Expression.NotEqual(member, propertyValue);
                        break;
                    // Reached through "!=" and builds the same test as "<>".
                    case Comparer.NotEqualEx1:
                        binaryExpr = Expression.NotEqual(member, propertyValue);
                        break;
                    // Left, Contains and Right accept only string properties and call StartsWith,
                    // Contains and EndsWith with the raw value.
                    case Comparer.Left:
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            // A null value yields constant true, so the condition drops out and
                            // every row passes; the same holds for Contains and Right.
                            if (value != null)
                            {
                                binaryExpr = Expression.Call(member, typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) }),
                                Expression.Constant(value));
                            }
                            else
                            {
                                binaryExpr = Expression.Constant(true);
                            }
                        }
                        else
                        {
                            throw new Exception("只有字符串属性才可以使用‘左’、‘中’、‘右’操作符。");
                        }
                        break;
                    case Comparer.Contains:
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            if (value != null)
                            {
                                binaryExpr = Expression.Call(member, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }),
                                    Expression.Constant(value));
                            }
                            else
                            {
                                binaryExpr = Expression.Constant(true);
                            }
                        }
                        else
                        {
                            throw new Exception("只有字符串属性才可以使用‘左’、‘中’、‘右’操作符。");
                        }
                        break;
                    case Comparer.Right:
                        if (propertyInfo.PropertyType.Name.StartsWith("String"))
                        {
                            if (value != null)
                            {
                                binaryExpr = Expression.Call(member, typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) }),
                                    Expression.Constant(value));
                            }
                            else
                            {
                                binaryExpr = Expression.Constant(true);
                            }
                        }
                        else
                        {
                            throw new Exception("只有字符串属性才可以使用‘左’、‘中’、‘右’操作符。");
                        }
                        break;
                    // Reached for a Comparer member without a case above, since
                    // RecursiveExpression is public and takes the enum directly.
                    default:
                        throw new Exception("输入的运算符不受支持。");
                }
                return binaryExpr;
            }
        }
       
        /// <summary>
        /// 动态创建Lambda表达式。
        /// </summary>
        /// <param name="propertyName">属性名。</param>
        /// <param name="comparer">运算符。</param>
        /// <param name="value">数值。</param>
        public Expression<Func<TSource, bool>> DynamicExpression(string propertyName, string comparer, object value)
        {
            // Builds x => path operator value. E.g. "Customer.Name", "中", "abc" splits into
            // Customer and Name; x.Customer is a class, so Name is read from it, and as a string
            // under Comparer.Contains the result is x => x.Customer.Name.Contains("abc").
            Comparer comparerEnum;
            // Operator text that is not a comparerDict key throws before any tree is built.
            if (!comparerDict.TryGetValue(comparer, out comparerEnum))
            {
                throw new Exception("输入的运算符不受支持。");
            }

            List<string> propertyList = propertyName.Split('.').ToList();
            var parameter = Expression.Parameter(typeof(TSource), "x");
            // The first name is read straight from the parameter; an unknown name makes
            // Expression.Property throw.
            MemberExpression memberExpression = Expression.Property(parameter, propertyList[0]);
            Expression where = RecursiveExpression(memberExpression, propertyList.Skip(1).ToList(), comparerEnum, value);

            var result = Expression.Lambda<Func<TSource, bool>>(where, new ParameterExpression[] { parameter });
            return result;
        }

        /// <summary>
        /// 按照类型转换，忽略不匹配的属性。
        /// </summary>
        public IQueryable<TResult> To<TResult>()
        {
            //创建缓存表达式
            Expression<Func<TSource, TResult>> selector = GetSelectExpression<TResult>();

            // Applies the cached projection to the stored query; nothing runs until the returned
            // query is enumerated.
            return _queryable.Select<TSource, TResult>(selector);
        }

        //静态缓存对象
        private static readonly ConcurrentDictionary<string, Expression> _cache = new ConcurrentDictionary<string, Expression>();

        //根据KEY获取缓存的表达式， 如果没有，则创建并添加到缓存
        private static Expression<Func<TSource, TResult>> GetSelectExpression<TResult>()
        {
            // The cache is static in the closed generic type, so every factory with the same
            // TSource shares it, and the key ties each stored Expression to one TResult so the
            // cast back succeeds.
            string key = GetKey<TResult>();

            Expression<Func<TSource, TResult>> d;
            //key存在于否？
            if (_cache.ContainsKey(key))
                //返回缓存表达式
                d = _cache[key] as Expression<Func<TSource, TResult>>;
            else
            {
                // Two threads missing the same key can both build; the later store wins, and both
                // selectors are built the same way.
                d = BuildExpression<TResult>();
                //添加到缓存
                _cache[key] = d;
            }

            return d;

        }

        /// <summary>
        /// Joins the two full names with no separator.
        /// </summary>
        private static string GetKey<TResult>()
        {
            return typeof(TSource).FullName + typeof(TResult).FullName;
        }

        //创建表达式
        private static Expression<Func<TSource, TResult>> BuildExpression<TResult>()
        {
            // Builds source => new TResult { ... } with one assignment for each writable result
            // property that BuildBinding can match; unmatched properties keep their default value,
            // and TResult needs a parameterless constructor for Expression.New.
            PropertyInfo[] sourceProperties = typeof(TSource).GetProperties();

            IEnumerable<PropertyInfo> resultPropertyInfo = typeof(TResult).GetProperties()
                                                                         .Where(w => w.CanWrite);

            ParameterExpression parameterExpression = Expression.Parameter(typeof(TSource), "source");


            // Null bindings mark unmatched properties and are dropped; the sequence is enumerated
            // when MemberInit is built.
            IEnumerable<MemberAssignment> memberAssignments = resultPropertyInfo.Select(s => BuildBinding(parameterExpression, s, sourceProperties))
                                                                                .Where(w => w != null);

            Expression<Func<TSource, TResult>> selector = Expression.Lambda<Func<TSource, TResult>>(
                                                            Expression.MemberInit(
                                                                Expression.New(typeof(TResult)), memberAssignments)
                                                            , parameterExpression);
            return selector;

        }


        //创建单个属性的内容信息
        private static MemberAssignment BuildBinding(Expression parameterExpression, MemberInfo resultProperty
                                                     , IEnumerable<PropertyInfo> sourceProperties)
        {

            // Names match exactly, case included, and a source property whose type the result
            // property cannot take is ignored.
            Type resultType = ((PropertyInfo)resultProperty).PropertyType;
            PropertyInfo sourceProperty = sourceProperties.FirstOrDefault(w => w.Name == resultProperty.Name && resultType.IsAssignableFrom(w.PropertyType));//匹配相同名称的属性

            string[] propertyNames;


            if (sourceProperty != null)
            {
                // item.TEST
                return Expression.Bind(resultProperty, Expression.Property(parameterExpression, sourceProperty));
            }
            else
            {
                //对于驼峰命名的属性分割之后再次匹配
                propertyNames = SplitCamelCase(resultProperty.Name);//匹配属性

                // Otherwise a name of exactly two camel-case words is read as a path, e.g.
                // CustomerName gives source.Customer.Name when Customer exists and its Name fits
                // the result type. The first word is matched by name only, and names of one or of
                // three or more words, such as CustomerFirstName, stay unmatched.
                if (propertyNames.Length == 2) //长度为2 匹配复杂属性
                {
                    sourceProperty = sourceProperties.FirstOrDefault(src => src.Name == propertyNames[0]);


                    if (sourceProperty != null)
                    {
                        var finalSourceProperty = sourceProperty.PropertyType.GetProperties()
                                                               .FirstOrDefault(src => src.Name == propertyNames[1] && resultType.IsAssignableFrom(src.PropertyType));

                        if (finalSourceProperty != null)
                        {
                            return Expression.Bind(resultProperty,
                                                   Expression.Property(Expression.Property(parameterExpression, sourceProperty),
                                                                       finalSourceProperty)
                                                  );
                        }


                    }

                }

            }



            // No match; BuildExpression drops this null and the property stays unset.
            return null;
        }

        private static string[] SplitCamelCase(string input)
        {

            return Regex.Replace(input, "([A-Z])", " $1").Trim().Split(' ');
        }

    }
}
