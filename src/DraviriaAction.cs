using System;

using System.Windows;

using System.Windows.Controls;


using Newtonsoft.Json;

namespace EasyClassServer
{
	//Action for Draviria
	public enum DraviriaAction
	{
		/// <summary>
		/// Race and random roll call share values 1 to 11; ACTION_REWARD_RESULT stays 11 here,
		/// apart from the reward block.
		/// </summary>
		ACTION_OPEN_RACE = 1,   //显示抢答界面
		ACTION_CLOSE_RACE = 2,   //关闭抢答界面
		ACTION_RACE_RESULT = 3,   //显示抢答结果界面
		ACTION_OPEN_RANDOM = 4,   //显示随机点名界面
		ACTION_CLOSE_RANDOM = 5,   //关闭随机点名界面
		ACTION_RANDOM_RESULT = 6,   //显示随机点名结果界面
		ACTION_RACE_WINDOW_OPENED = 7,   //抢答界面显示通知
		ACTION_RACE_WINDOW_CLOSED = 8,   //抢答界面关闭通知
		ACTION_RANDOM_WINDOW_OPENED = 9,   //随机点名界面显示通知
		ACTION_RANDOM_WINDOW_CLOSED = 10,  //随机点名界面关闭通知
		ACTION_REWARD_RESULT = 11,  //奖励加分通知

		/// <summary>
		/// Each feature takes its own hundreds block; add new members inside their block and leave
		/// existing numbers unchanged.
		/// </summary>
		ACTION_OPEN_VOTE = 101,   //开启投票
		ACTION_CLOSE_VOTE = 102,   //关闭投票
		ACTION_VOTE_WINDOW_OPENED = 103,   //投票界面显示通知
		ACTION_VOTE_WINDOW_CLOSED = 104,  //投票界面关闭通知
		ACTION_VOTE_RESULT = 105,   //投票结果通知

		ACTION_OPEN_REWARD = 201,   //开启奖励
		ACTION_CLOSE_REWARD = 202,   //关闭奖励
		ACTION_REWARD_WINDOW_OPENED = 203,   //奖励界面显示通知
		ACTION_REWARD_WINDOW_CLOSED = 204,  //奖励界面关闭通知

		/// <summary>
		/// Lock screen block starts at 301.
		/// </summary>
		ACTION_OPEN_LOCK_SCREEN = 301,  // 开启屏幕锁功能
		ACTION_CLOSE_LOCK_SCREEN = 302,  // 关闭屏幕锁功能
		ACTION_LOCK_SCREEN_ON = 303,  // 启用屏幕锁定
		ACTION_LOCK_SCREEN_OFF = 304,  // 解除屏幕锁定
		ACTION_REQUEST_SYNC_LOCK_STATE = 305  //请求同步锁屏状态
	}
}
