/*
 * Describes one ORM and builds its models: CreateContextModel runs the stored factory and stamps
 * the new model with this descriptor, through which generation later finds the ORM's description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityDeveloper
{
	/// <summary>
	/// One ORM: its model file extensions, predefined templates and the kind of model it creates.
	/// </summary>
	class ModelDescriptor
	{
		private readonly Func<ContextModel> createModel;
		private readonly PredefinedTemplate[] templates;

		public ModelDescriptor(string ormDescription, string ormSuffix, string[] fileExtensions, Func<ContextModel> createModel, params PredefinedTemplate[] templates)
		{
			OrmDescription = ormDescription;
			FileExtensions = fileExtensions;
			OrmEvalInfo = new OrmEvalInfo(ormSuffix);
			this.createModel = createModel;
			this.templates = templates;
		}

		public string OrmDescription { get; private set; }

		public string[] FileExtensions { get; private set; }

		public OrmEvalInfo OrmEvalInfo { get; private set; }

		/// <summary>
		/// Copies the template array into a new list on each call, so changes to the list leave the
		/// descriptor unchanged.
		/// </summary>
		public List<PredefinedTemplate> GetPredefinedTemplates()
		{
			return templates.ToList();
		}

		public ContextModel CreateContextModel()
		{
			var model = createModel();
			model.Descriptor = this;
			return model;
		}
	}
}
