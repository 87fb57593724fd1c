using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Database;

namespace zallaLia.Mobile.Core.Data.Repositories
{
	/// <summary>
	/// Generic repository that uses the model's type name as the table name and picks its
	/// connection per type from the data context.
	/// </summary>
	class SqliteRepository<TModel> : IRepository<TModel>
		where TModel : class, IRecord, new()
	{
		protected readonly IDataContext Context;
		private IDomeSqliteConnection Connection
		{
			get
			{
				// The type is cached on first use, and the connection is looked up again on every
				// access.
				if (_type == null)
				{
					_type = typeof(TModel);
				}
				return Context.GetConnectionForType(_type);
			}
		}
		 
		private Type _type;

		public SqliteRepository(IDataContext context)
		{
			Context = context;
		}

		public virtual void Save(TModel model)
		{
			// An ID of 0 marks a model that has not been stored yet, and the insert assigns its
			// auto-increment key. Any other ID is treated as an update of an existing row.
			if (model.ID == 0)
			{
				// Save it
				Connection.Insert(model, typeof(TModel));
			}
			else
			{
				// Update it
				Connection.Update(model, typeof(TModel));
			}
		}

		/// <summary>
		///     Gets the model by its serialized identity.
		/// </summary>
		/// <param name="id"> The identity of the model. </param>
		/// <returns> The model. </returns>
		public virtual TModel Get(int id)
		{
			return Get("ID", id);
		}
		 
		/// <summary>
		/// Deletes the model.
		/// </summary>
		/// <param name="id">The ID of the model to delete.</param>
		public virtual void Delete(int id)
		{
			Connection.Delete<TModel>(id);
		}

		/// <summary>
		///     Gets the model by using an expression pointing to a property.
		/// </summary>
		/// <param name="selector"> The expression "Model => Model.ModelPropertyName" </param>
		/// <param name="value"> The value for the column to select. </param>
		/// <returns> The model if found, else <c>null</c>. </returns>
		public TModel Get(Expression<Func<TModel, object>> selector, object value)
		{
			var prop = GetProperty(selector);
			return Get(prop.Name, value);
		}
		private static PropertyInfo GetProperty<T, TValue>(Expression<Func<T, TValue>> selector)
		{
			// Accepts either a lambda or a bare body. Value-type properties appear inside a
			// conversion node, because the selector returns object.
			Expression body = selector;
			if (body is LambdaExpression)
				body = ((LambdaExpression)body).Body;

			var memberExpr = body as MemberExpression;
			if (memberExpr == null)
			{
				// For example, m => m.SyncID is wrapped as Convert(m.SyncID), so the member is
				// read from the operand.
				memberExpr = ((UnaryExpression)((LambdaExpression)selector).Body).Operand as MemberExpression;
				if (memberExpr == null) throw new ArgumentException("Could not get property name", "selector");
			}

			// Returns null when the member is a field rather than a property.
			var property = memberExpr.Member as PropertyInfo;
			return property;
		}

		public virtual TModel Get(string propertyName, object value)
		{
			// For example, Get("ID", 5) on Workflow runs SELECT * FROM "Workflow" WHERE "ID" = ?;
			// with 5 bound. Only the first matching row is returned.
			var query = String.Format("SELECT * FROM \"{0}\" WHERE \"{1}\" = ?;", typeof(TModel).Name, propertyName);
			var model = Connection.Query<TModel>(query, value).FirstOrDefault();
			Preprocess(model);
			
			return model;
		}

		private void Preprocess(TModel model)
		{
			// A missing row returns null without invoking BeforeReturn.
			if (model == null)
			{
				return;
			}
			LazyLoader.FillLazyLoaders(model, Connection);
			BeforeReturn(model);
		}

		/// <summary>
		///     Gets all models in the repository.
		/// </summary>
		public virtual IEnumerable<TModel> All
		{
			get
			{
				// Rows are preprocessed lazily, one at a time, as the caller enumerates.
				foreach (var item in Connection.Table<TModel>())
				{
					Preprocess(item);
					yield return item;
				}
			}
		}
		
		/// <summary>
		/// This method is invoked after all related entities of the model have been resolved but
		/// before the instance is returned.
		/// </summary>
		/// <param name="model">The model that the method is acting upon.</param>
		protected virtual void BeforeReturn(TModel model)
		{
		}

		/// <summary>
		/// Gets a value indicating whether the table exists.
		/// </summary>
		public bool TableExists
		{
			get
			{
				// The table name checked is the model's type name, the same name Get queries.
				return Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?;", typeof(TModel).Name) > 0;
			}
		}
	}
}
