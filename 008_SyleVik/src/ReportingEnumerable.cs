using System;
using System.Collections.Generic;

namespace SyleVik
{
	/// <summary>
	/// Класс предназначен для реализации обобщенных обработчиков прогресса внутри стандартного
	/// цикла foreach
	/// </summary>
	public static class ReportingEnumerable
	{
		/// <summary>
		/// The stack starts with one entry, 1, and PopDefaultStep never removes that last entry, so
		/// Peek always has a value to return.
		/// </summary>
		private static readonly Stack<int> sDefaultStep = new Stack<int>(new[] { 1 });
		/// <summary>
		/// Шаг по умолчанию = 1
		/// </summary>
		public static int DefaultStep { get { return sDefaultStep.Peek(); } }
		/// <summary>
		/// Установка нового шага по умолчанию
		/// </summary>
		/// <param name="nDefaultStep">Новый шаг по умолчанию</param>
		public static void PushDefaultStep(int nDefaultStep)
		{
			// Nothing checks the step here. A zero step makes the modulo in
			// ReportingEnumerator.MoveNext throw DivideByZeroException on the first item.
			sDefaultStep.Push(nDefaultStep);
		}
		/// <summary>
		/// Восстановление предыдущего значения шага по умолчанию
		/// </summary>
		public static void PopDefaultStep()
		{
			// When only the base entry is left, an extra Pop is silently ignored instead of
			// throwing on an empty stack. An unbalanced Pop therefore cannot remove the base step
			// of 1.
			if (sDefaultStep.Count > 1)
			{
				sDefaultStep.Pop();
			}
		}

		/// <summary>
		/// Расширение обработки коллекции callback'ом на прогресс обработки коллекции.
		/// callback будет вызываться каждые DefaultStep итераций
		/// </summary>
		/// <typeparam name="T">Тип элемента коллекции</typeparam>
		/// <param name="en">Нумератор обрабатываемой коллекции</param>
		/// <param name="report">Обработчик прогресса</param>
		/// <returns>Обертывающая нумерация, созданная на основе исходной коллекции и обработчика прогресса</returns>
		public static ReportingEnumerable<T> Report<T>(this IEnumerable<T> en, Action<int> report)
		{
			// The default step is read once, when the wrapper is built. A later Push or Pop does
			// not change loops that were already created.
			return Report<T>(en, report, DefaultStep);
		}
		/// <summary>
		/// Расширение обработки коллекции callback'ом на прогресс обработки коллекции.
		/// callback будет вызываться каждые DefaultStep итераций
		/// </summary>
		/// <typeparam name="T">Тип элемента коллекции</typeparam>
		/// <param name="en">Нумератор обрабатываемой коллекции</param>
		/// <param name="reportStart">Обработчик начала коллекции</param>
		/// <param name="reportProgress">Обработчик прогресса</param>
		/// <returns>Обертывающая нумерация, созданная на основе исходной коллекции и обработчика прогресса</returns>
		public static ReportingEnumerable<T> Report<T>(this IEnumerable<T> en, Action<T> reportStart, Action<T, int> reportProgress)
		{
			return new ReportingEnumerable<T>(en, reportStart, reportProgress, DefaultStep);
		}
		/// <summary>
		/// Расширение обработки коллекции callback'ом на прогресс обработки коллекции.
		/// callback будет вызываться каждые nReportStep итераций
		/// </summary>
		/// <typeparam name="T">Тип элемента коллекции</typeparam>
		/// <param name="en">Нумератор обрабатываемой коллекции</param>
		/// <param name="report">Обработчик прогресса</param>
		/// <param name="nReportStep">Шаг вызова обработчика прогресса</param>
		/// <returns>Обертывающая нумерация, созданная на основе исходной коллекции и обработчика прогресса</returns>
		public static ReportingEnumerable<T> Report<T>(this IEnumerable<T> en, Action<int> report, int nReportStep)
		{
			// The start callback is a no-op, and the progress callback drops the item and passes
			// only the iteration index.
			return new ReportingEnumerable<T>(en, item => { }, (item, n) => report(n), nReportStep);
		}
		/// <summary>
		/// Расширение обработки коллекции callback'ом на прогресс обработки коллекции.
		/// callback будет вызываться каждые Clamp(nCount/10, nMinStep, nMaxStep) итераций
		/// </summary>
		/// <typeparam name="T">Тип элемента коллекции</typeparam>
		/// <param name="en">Нумератор обрабатываемой коллекции</param>
		/// <param name="report">Обработчик прогресса</param>
		/// <param name="nCount">Предполагаемое количество элементов обрабатываемой коллекции</param>
		/// <param name="nMinStep">Минимальный шаг</param>
		/// <param name="nMaxStep">Максимальный шаг</param>
		/// <returns>Обертывающая нумерация, созданная на основе исходной коллекции и обработчика прогресса</returns>
		public static ReportingEnumerable<T> Report<T>(this IEnumerable<T> en, Action<int> report, int nCount, int nMinStep, int nMaxStep)
		{
			// This keeps the step between the minimum and the maximum, with the minimum winning if
			// the two conflict. For example, nCount 5000, min 10, max 100 gives Min(500, 100) =
			// 100, so the step is 100. nCount 50 gives Max(10, 5) = 10, so the step is 10.
			return new ReportingEnumerable<T>(en, item => { }, (item, n) => report(n), Math.Max(nMinStep, Math.Min(nCount / 10, nMaxStep)));
		}
	}

	/// <summary>
	/// Класс предназначен для реализации обобщенных обработчиков прогресса внутри стандартного
	/// цикла foreach
	/// </summary>
	public static class ReportingEnumerator
	{
		/// <summary>
		/// Расширение обработки коллекции callback'ом на прогресс обработки коллекции
		/// </summary>
		/// <typeparam name="T">Тип элемента коллекции</typeparam>
		/// <param name="en">Нумератор обрабатываемой коллекции</param>
		/// <param name="report">Обработчик прогресса</param>
		/// <param name="nReportStep">Шаг вызова обработчика прогресса</param>
		/// <returns>Обертывающий нумератор, созданный на основе исходного нуменератора и обработчика прогресса</returns>
		public static ReportingEnumerator<T> Report<T>(this IEnumerator<T> en, Action<T, int> report, int nReportStep)
		{
			// The start callback is a no-op here. Only progress is reported.
			return new ReportingEnumerator<T>(en, item => { }, report, nReportStep);
		}
	}

	/// <summary>
	/// Обертывающая коллекция для обеспечения передачи информации о прогрессе обработки основной коллекции
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции</typeparam>
	public class ReportingEnumerable<T> : IEnumerable<T>
	{
		private readonly IEnumerable<T> mEnum;
		private readonly Action<T> mReportStart;
		private readonly Action<T, int> mReportProgress;
		private readonly int mReportStep;

		/// <summary>
		/// Конструктор обертывающей коллекции для обеспечения передачи информации о прогрессе обработки основной коллекции
		/// </summary>
		/// <param name="en">Обрабатываемая коллекция</param>
		/// <param name="reportStart">Обработчик запуска цикла</param>
		/// <param name="reportProgress">Обработчик прогресса</param>
		/// <param name="nReportStep">Шаг вызова обработчика прогресса</param>
		public ReportingEnumerable(IEnumerable<T> en, Action<T> reportStart, Action<T, int> reportProgress, int nReportStep)
		{
			mEnum = en;
			mReportStart = reportStart;
			mReportProgress = reportProgress;
			mReportStep = nReportStep;
		}
		/// <summary>
		/// Метод для получения нумератора
		/// </summary>
		/// <returns>Созданный нумератор</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Each call creates a fresh wrapper with its own counter, so every foreach starts
			// counting again from 0.
			return new ReportingEnumerator<T>(mEnum.GetEnumerator(), mReportStart, mReportProgress, mReportStep);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new ReportingEnumerator<T>(mEnum.GetEnumerator(), mReportStart, mReportProgress, mReportStep);
		}

	}

	/// <summary>
	/// Обертывающий нумератор для обеспечения передачи информации о прогрессе обработки основной коллекции
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции</typeparam>
	public class ReportingEnumerator<T> : IEnumerator<T>
	{
		private readonly IEnumerator<T> mEnum;
		private readonly Action<T> mReportStart;
		private readonly Action<T, int> mReportProgress;
		private readonly int mReportStep;
		private int mCurrent;

		/// <summary>
		/// Конструктор обертывающего нумератора для обеспечения передачи информации о прогрессе обработки основной коллекции
		/// </summary>
		/// <param name="en">Обрабатываемая коллекция</param>
		/// <param name="reportStart">Обработчик запуска цикла</param>
		/// <param name="reportProgress">Обработчик прогресса</param>
		/// <param name="nReportStep">Шаг вызова обработчика прогресса</param>
		public ReportingEnumerator(IEnumerator<T> en, Action<T> reportStart, Action<T, int> reportProgress, int nReportStep)
		{
			mEnum = en;
			mReportStart = reportStart;
			mReportProgress = reportProgress;
			mReportStep = nReportStep;
		}
		#region IEnumerator<T> Members

		/// <summary>
		/// Disposing the wrapper also disposes the wrapped enumerator, so foreach cleanup reaches
		/// the source.
		/// </summary>
		public void Dispose()
		{
			mEnum.Dispose();
		}

		public void Reset()
		{
			mEnum.Reset();
			// The counter is set back to 0 so that the start callback and progress reporting begin
			// again after Reset.
			mCurrent = 0;
		}

		public T Current { get { return mEnum.Current; } }

		object System.Collections.IEnumerator.Current { get { return mEnum.Current; } }

		/// <summary>
		/// Progress is reported before the counter goes up, so the index passed is zero-based. With
		/// a step of 3, reports happen at indexes 0, 3, 6 and so on. The end of the sequence always
		/// gets one final report.
		/// </summary>
		public bool MoveNext()
		{
			if (mEnum.MoveNext())
			{
				// The start callback runs only for the first item. An empty source never calls it.
				if (mCurrent == 0)
				{
					mReportStart(mEnum.Current);
				}
				// The first item always triggers a report, because 0 % step is 0.
				if ((mCurrent % mReportStep) == 0)
				{
					mReportProgress(mEnum.Current, mCurrent);
				}
				mCurrent++;
				return true;
			}
			else
			{
				// This final report passes default(T) as the item and the total number of items as
				// the count. An empty source therefore gets a single report with count 0. Each
				// extra MoveNext call after the end sends the same report again.
				mReportProgress(default(T), mCurrent);
				return false;
			}
		}

		#endregion
	}
}
