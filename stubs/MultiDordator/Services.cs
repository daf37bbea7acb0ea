// Stand-in for the MultiDordator cloud service's news, survey and metrics clients. The server folder
// holds news.json (a list of items), surveys/ID.json (each an open survey), answers/ID/USER.json,
// metrics.txt and crashes.txt. Replies come on a later frame; with no server they never come.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MultiDordator
{
	public class AppNewsService : MonoBehaviour
	{
		public class AppNews
		{
			public string name, text, linkName, link;
		}

		List<AppNews> newsList;
		public bool isRefreshed;

		public List<AppNews> getNewsList { get { return newsList; } }

		public void setApp(string appId, string secret) { }

		public void getNews(int offset, int count)
		{
			StartCoroutine(Server.Later(() => { }, () => {
				List<AppNews> all = Server.Read<List<AppNews>>("news.json");
				if (all != null) {
					newsList = all.Skip(offset).Take(count).ToList();
					isRefreshed = true;
				}
			}));
		}
	}

	public class SurveyService : MonoBehaviour
	{
		public interface SurveyCallback
		{
			void onOpenListReceived(List<long> openSurveyIds);
			void onSurveyAnswersSent(long surveyId);
			void onCanParticipateReceived(long surveyId, bool canParticipate);
			void onSurveyReceived(Survey survey);
		}

		public enum SurveyType { Survey, Poll }

		public enum QuestionType { MultipleChoice, FreeText }

		public class Survey
		{
			public long id;
			public SurveyType type;
			public List<Question> questions = new List<Question>();
		}

		/// <summary>answer is what the player chose or typed, sent by sendAnswers.</summary>
		public class Question
		{
			public string question;
			public QuestionType type;
			public List<Choice> choices = new List<Choice>();
			public string answer;
		}

		public class Choice
		{
			public string text;
		}

		SurveyCallback callback;
		public string myId;

		public void setApp(string appId, string secret) { }

		public void setSurveyServiceCallback(SurveyCallback callback) { this.callback = callback; }

		public void refreshOpenSurveys()
		{
			Reply(() => {
				string dir = Server.File("surveys");
				string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json") : new string[0];
				callback.onOpenListReceived(files.Select(f => long.Parse(Path.GetFileNameWithoutExtension(f))).ToList());
			});
		}

		/// <summary>False once myId has answered the survey.</summary>
		public void getCanParticipate(long surveyId) { Reply(() => callback.onCanParticipateReceived(surveyId, !File.Exists(Server.File(AnswersFile(surveyId))))); }

		public void getSurvey(long surveyId)
		{
			Reply(() => {
				Survey survey = Server.Read<Survey>(Path.Combine("surveys", surveyId + ".json"));
				survey.id = surveyId;
				callback.onSurveyReceived(survey);
			});
		}

		public void sendAnswers(Survey survey)
		{
			Reply(() => {
				Server.Write(AnswersFile(survey.id), survey.questions.Select(q => new { q.question, q.answer }));
				callback.onSurveyAnswersSent(survey.id);
			});
		}

		string AnswersFile(long surveyId) { return Path.Combine("answers", surveyId + "", myId + ".json"); }

		void Reply(Action online) { StartCoroutine(Server.Later(() => { }, online)); }
	}

	public class Bugmetrics : MonoBehaviour
	{
		static string crashApp, crashVersion;

		/// <summary>From now on every exception that the engine logs goes to the server's crashes.txt.</summary>
		public static void enableCrashReporting(string app, string version)
		{
			crashApp = app;
			crashVersion = version;
			Application.logMessageReceived -= Report;
			Application.logMessageReceived += Report;
		}

		static void Report(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
				Server.Append("crashes.txt", crashApp, crashVersion, condition, stackTrace.Replace('\n', ' '));
		}

		/// <summary>One line of the server's metrics.txt.</summary>
		public void send(string deviceId, string appName, string appVersion, string xmlData) { Server.Append("metrics.txt", deviceId, appName, appVersion, xmlData); }
	}
}
