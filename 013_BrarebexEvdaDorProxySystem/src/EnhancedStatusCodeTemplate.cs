using System;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The subject and detail of an enhanced status code ("y.z" of "x.y.z"), without its class. The
	/// class follows from the reply the code is used in, so one template serves 4xx and 5xx replies
	/// alike.
	/// </summary>
	[Serializable]
	public struct EnhancedStatusCodeTemplate
	{
		private readonly SubjectStatusCode _Subject;
		private readonly int _Detail;

		/// <summary>
		/// Gets the subject of the status code.
		/// </summary>
		public SubjectStatusCode Subject
		{
			get { return _Subject; }
		}

		/// <summary>
		/// Gets the detail of the status code.
		/// </summary>
		public int Detail
		{
			get { return _Detail; }
		}

		/// <summary>
		/// Creates a template for the enhanced status codes "x.subject.detail".
		/// </summary>
		/// <param name="subject">The subject of the status code.</param>
		/// <param name="detail">The detail of the status code, one to three digits.</param>
		public EnhancedStatusCodeTemplate(SubjectStatusCode subject, int detail)
		{
			EnhancedStatusCode.ValidateSubjectAndDetail(subject, detail);

			_Subject = subject;
			_Detail = detail;
		}
	}
}
